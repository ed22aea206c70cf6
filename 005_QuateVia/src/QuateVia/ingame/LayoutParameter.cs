/*
 * Holds grid layout limits for a trial: orientation, maximum columns and rows, a custom-layout
 * flag and the number of rows used.
 */
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    public class LayoutParameter
    {
        public LayoutOrientation orientation = LayoutOrientation.landscape;
        public int maxColumns;
        public int maxRows;
        public bool customLayout = false;

        public int rowsUsed = 0;
    }
}
