/*
 * Shows an icon for the current server activity. Setting Status swaps the Image's sprite for the
 * matching one of four icons, and the serialized backing field keeps the value between sessions.
 */
using UnityEngine;
using UnityEngine.UI;

//changes icon for different operations
public class ServerAnimation : MonoBehaviour
{
    public enum AnimStatus
	{
        Uploading, Downloading, Synchronizing, Local
    }

    public Sprite UploadingIcon;
    public Sprite DownloadingIcon;
    public Sprite SynchronizingIcon;
    public Sprite LocalIcon;
    public Image icon;

    [SerializeField]
    [Candlelight.PropertyBackingField( "Status" )]
    AnimStatus _status = AnimStatus.Local;
    public AnimStatus Status
    {
        get { return _status; }
        set
        {
            // Assigning the current value returns early, so the sprite is not refreshed. The field
            // starts as Local, so setting Local first never applies LocalIcon.
            if (_status == value)
                return;

            _status = value;
            switch( _status )
            {
            case AnimStatus.Downloading:
                icon.sprite = DownloadingIcon;
                break;
            case AnimStatus.Uploading:
                icon.sprite = UploadingIcon;
                break;
            case AnimStatus.Synchronizing:
                icon.sprite = SynchronizingIcon;
                break;
            case AnimStatus.Local:
                icon.sprite = LocalIcon;
                break;
            }
        }
    }
}
