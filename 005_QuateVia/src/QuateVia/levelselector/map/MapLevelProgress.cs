/*
 * Holds one map area's saved progress: its index, column span, selected level, and the level and
 * decoration pawns with their grid cells. It writes this to a compact binary layout and reads it
 * back. Serialize and Deserialize go through the fields in the same fixed order, mostly as 16-bit
 * shorts, so the two must change together. A pawn's non-default module is packed into its id after
 * a '|' separator and split out again on load. SelectedLevelPawn and SelectedLevel turn the saved
 * index into a pawn and a level, and treat an out-of-range index as no selection.
 */
using QuateVia.GraphoTools.serialization;
using QuateVia.ingame;
using QuateVia.levels;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Contains every level the user has played on a specific map realm. Used to make saving the map realms progress easier.
    /// </summary>
    [System.Serializable]
    public class MapLevelProgress : ICustomSerializable
    {
        [Serializable]
        public struct Pawn
        {
            public string id;
            public int row;
            public int column;
            public IngameModule module;

            public MapScreenGrid.Coordinate Coordinate
            {
                get { return new MapScreenGrid.Coordinate(this.row, this.column); }
            }

            public Pawn(string id, MapScreenGrid.Coordinate position)
            {
                this.id = id;
                this.row = position.Row;
                this.column = position.Column;
                this.module = IngameModule.Generic;
            }

            public Pawn(string id, int row, int column)
            {
                this.id = id;
                this.row = row;
                this.column = column;
                this.module = IngameModule.Generic;
            }
        }

        public int index;
        /// <summary>
        /// -1 means no selection; any value outside levelPawns reads as none as well.
        /// </summary>
        public int selectedLevelPawnIndex;
        public bool isSelectedLevelFinished;
        public Pawn[] levelPawns;
        public Pawn[] decoratorPawns;

        /// <summary>
        /// Grid column span of this area, saved as shorts.
        /// </summary>
        public int areaFirstColumn;
        public int areaLastColumn;

        /// <summary>
        /// Neither written by Serialize nor read by Deserialize.
        /// </summary>
        [Obsolete("Map paths are no longer saved!")]
        public System.Collections.Generic.List<MapScreenGrid.Coordinate[]> paths = new System.Collections.Generic.List<MapScreenGrid.Coordinate[]>();              // Used to draw area between pawns

        private const char MODULE_TYPE_SEPARATOR = '|';
        private const IngameModule DEFAULT_MODULE_TYPE = IngameModule.Generic;


        public MapLevelProgress()
        {
            // Both pawn arrays stay null here; Serialize needs both set, since Count() on a null
            // array throws.
            selectedLevelPawnIndex = -1;
            isSelectedLevelFinished = false;
        }

        public MapLevelProgress(string levelName, int row, int column)
        {
            // Only levelPawns is set; decoratorPawns stays null.
            levelPawns = new Pawn[] { new Pawn(levelName, row, column) };
            selectedLevelPawnIndex = -1;
            isSelectedLevelFinished = false;
        }

        public GameLevel SelectedLevel
        {
            get
            {
                Pawn? pawn = SelectedLevelPawn;
                // Gives null when there is no valid selection.
                return pawn == null ? null : GameLevels.Instance.GetLevel(pawn.Value.id, true);
            }
        }

        public Pawn? SelectedLevelPawn
        {
            get
            {
                // A null array, a negative index, or one at or past the length all give null; for
                // example, index 3 with three pawns gives null.
                return (levelPawns != null && selectedLevelPawnIndex >= 0 && selectedLevelPawnIndex < levelPawns.Length) ? (Pawn?)levelPawns[selectedLevelPawnIndex] : null;
            }
        }

        public bool IsFinished
        {
            get
            {
                return this.isSelectedLevelFinished;
            }
            set
            {
                this.isSelectedLevelFinished = value;
            }
        }

        public CustomSerializationType GetCustomSerializationType()
        {
            return CustomSerializationType.MAP_LEVEL_HISTORY;
        }

        /// <summary>
        /// Layout: short index, short first column, short last column, bool finished flag, short
        /// selected index, then for level pawns and after them decorator pawns a short count
        /// followed per pawn by a length-prefixed id string and short row and column; the short
        /// casts keep only the low 16 bits of larger ints.
        /// </summary>
        public byte[] Serialize()
        {
            using (var ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    bw.Write((short)index);
                    bw.Write((short)areaFirstColumn);
                    bw.Write((short)areaLastColumn);
                    bw.Write(isSelectedLevelFinished);
                    bw.Write((short)selectedLevelPawnIndex);

                    foreach (Pawn[] pawns in new Pawn[][] { levelPawns, decoratorPawns })
                    {
                        bw.Write((short)pawns.Count());
                        foreach (Pawn pawn in pawns)
                        {
                            // An id already holding the separator would be split apart on load, so
                            // it is refused.
                            if (pawn.id.Contains(MODULE_TYPE_SEPARATOR))
                            {
                                throw new ArgumentException("Pawn name must not contain " + MODULE_TYPE_SEPARATOR + " characters!");
                            }

                            // A pawn with id "abc" and a module whose int value is 3 is written as
                            // "abc|3"; a Generic pawn keeps its bare id.
                            string id = pawn.module == MapLevelProgress.DEFAULT_MODULE_TYPE ? pawn.id : pawn.id + MODULE_TYPE_SEPARATOR + ((int)pawn.module).ToString();
                            bw.Write(id);
                            bw.Write((short)pawn.row);
                            bw.Write((short)pawn.column);
                        }
                    }
                    bw.Flush();
                }
                // ToArray is read after the writer's using block has closed the stream, which
                // MemoryStream allows.
                return ms.ToArray();
            }
        }

        public void Deserialize(byte[] data)
        {
            using (var ms = new MemoryStream(data, 0, data.Length))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    // Reads exactly the order Serialize writes; data that ends early makes the
                    // reader throw.
                    index = reader.ReadInt16();
                    areaFirstColumn = reader.ReadInt16();
                    areaLastColumn = reader.ReadInt16();
                    isSelectedLevelFinished = reader.ReadBoolean();
                    selectedLevelPawnIndex = reader.ReadInt16();
                    // Pass 0 fills levelPawns and pass 1 decoratorPawns, matching the write order.
                    for (int k = 0; k < 2; k++)
                    {
                        int pawnCount = reader.ReadInt16();
                        Pawn[] pawns = new Pawn[pawnCount];
                        for (int i = 0; i < pawnCount; i++)
                        {
                            string id = reader.ReadString();
                            int row = reader.ReadInt16();
                            int col = reader.ReadInt16();

                            Pawn pawn = new Pawn(id, row, col);
                            // "abc|3" becomes id "abc" with module 3; ids without the separator
                            // keep Generic from the constructor.
                            if (pawn.id.Contains(MODULE_TYPE_SEPARATOR))
                            {
                                string[] split = pawn.id.Split(MODULE_TYPE_SEPARATOR);
                                pawn.id = split[0];
                                pawn.module = (IngameModule)int.Parse(split[1]);
                            }

                            pawns[i] = pawn;
                        }

                        if (k == 0)
                        {
                            this.levelPawns = pawns;
                        }
                        else if (k == 1)
                        {
                            this.decoratorPawns = pawns;
                        }
                    }
                }
            }
        }
    }
}
