/*
 * One parsed content item: its content string and the instance strings that may be shown for it.
 * instances starts empty, and the distractor lists start null.
 */
using System.Collections.Generic;
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
    public class ContentData
    {
        public string content;
        public List<string> distractors;
        public List<string> forbiddenDistractors;
        public IList<string> instances = new List<string>();
    }
}
