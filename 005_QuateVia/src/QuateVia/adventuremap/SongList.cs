/*
 * A lazily created singleton that reads the song list text through ResourceList on first access.
 * Each non-blank line not starting with "#" has the form "caption | filename", and both sides are
 * trimmed. A missing file leaves the list empty.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class SongList
    {
        private const string SONG_LIST_FILE = "sound/songs/songslist.txt";

        public struct SongInfo
        {
            public string caption;
            public string filename;

            public override string ToString()
            {
                return this.caption + " | " + this.filename;
            }
        }

        private List<SongInfo> songs = new List<SongInfo>();

        private static SongList _instance = null;
        public static SongList Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SongList();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Checks for an instance without creating one, so no file is read.
        /// </summary>
        public static bool HasInstance => _instance != null;

        private SongList()
        {
            string songListText = ResourceList.Instance.GetText(SONG_LIST_FILE);

            if (songListText != null)
            {
                ParseSongs(songListText);
            }
        }

        private void ParseSongs(string songListText)
        {
            using (StringReader reader = new StringReader(songListText))
            {
                string line = null;

                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (line.Length > 0 && !line.StartsWith("#"))
                    {
                        // Splits on '|' and uses the first two pieces; any further pieces are
                        // ignored.
                        string[] parts = line.Split('|');

                        SongInfo info;
                        info.caption = parts[0].Trim();
                        info.filename = parts[1].Trim();

                        this.songs.Add(info);
                    }
                }
            }
        }

        public int GetSongCount()
        {
            return this.songs.Count;
        }

        public SongInfo GetSongInfo(int index)
        {
            // The index must be in 0..GetSongCount()-1.
            return this.songs[index];
        }
    }
}
