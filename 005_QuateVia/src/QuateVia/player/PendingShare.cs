/*
 * Plain data for one pending share: sharer, target email, code, group and player names.
 */
using System.Collections.Generic;

namespace QuateVia.player {
public class PendingShare {
    public string sharerName;
    public string targetEmail;
    public string authCode;
    public List<string> groupNames, playerNames; 
}
}
