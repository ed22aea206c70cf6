/*
 * Holds the alternative models for an avatar's head, brows, ears and eyes, plus its body.
 * ActivateHead, ActivateBrows and ActivateEars show only the entry at the given index, hide the
 * rest, and remember the index for the matching getters. The Hide methods hide every entry without
 * changing the remembered index.
 */
using QuateVia.player;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Playables;


namespace QuateVia.avatar
{
    public class NewAvatarCustomization : MonoBehaviour
    {
        public List<GameObject> heads; //possible different head models
        public List<GameObject> brows; //possible different eyebrow models
        public List<GameObject> ears;
        public List<GameObject> eyes; //possible different eye models


        [Space]
        public GameObject body; //model of the body

        

        [Space]
        public PlayableAsset levelBookOpenSequence;
        public PlayableAsset levelBookCloseSequence;
        public Transform levelBook;

        /// <summary>
        /// All three start at 0 until an Activate call sets them.
        /// </summary>
        private int activeHeadIndex;
        private int activeBrowsIndex;
        private int activeEarsIndex;

        /// <summary>
        /// An index outside the list hides every head but is still stored, and GetActiveHead then
        /// throws.
        /// </summary>
        public void ActivateHead(int index)
        {
            for (int i = 0; i < heads.Count; i++)
            {
                heads[i].SetActive(i == index);
            }


            activeHeadIndex = index;
        }
        public GameObject GetActiveHead()
        {
            return heads[activeHeadIndex];
        }

        public int GetActiveHeadIndex() {
            return activeHeadIndex;
        }

        /// <summary>
        /// Spits out the Y-axis modifier limit we manually set for specific face meshes
        /// to look up and down to not break the face mesh.
        /// </summary>
        public float GetEyeVerticalLimit() {
            // The limit depends only on the remembered head index. Index 4 gives 12.5, and any
            // index without a case, such as the initial 0, gives 25.
            switch(activeHeadIndex) {
                case 1: //stevehead
                    return 20f;
                case 3: //bighead
                case 5: //longface
                    return 15f;
                case 4: //twineyelids
                    return 12.5f;
                default:
                    return 25f;
            }
        }
        /// <summary>
        /// Works like ActivateHead, but for the brows list.
        /// </summary>
        public void ActivateBrows(int index)
        {
            for (int i = 0; i < brows.Count; i++)
            {
                brows[i].SetActive(i == index);
            }

            activeBrowsIndex = index;
        }
        public GameObject GetActiveBrows()
        {
            return brows[activeBrowsIndex];
        }

        public int GetActiveBrowsIndex()
        {
            return activeBrowsIndex;
        }


        public void ActivateEars(int index)
        {
            for (int i = 0; i < ears.Count; i++)
            {
                ears[i].SetActive(i == index);
            }

            activeEarsIndex = index;
        }
        public GameObject GetActiveEars()
        {
            return ears[activeEarsIndex];
        }

        public int GetActiveEarsIndex()
        {
            return activeEarsIndex;
        }


        /// <summary>
        /// Hiding leaves activeHeadIndex as it is, so GetActiveHead still returns the now hidden
        /// head.
        /// </summary>
        public void HideHeads() {
            foreach(GameObject obj in heads) {
                obj.SetActive(false);
            }
        }

        public void HideEars() {
            foreach(GameObject obj in ears) {
                obj.SetActive(false);
            }
        }

        public void HideBrows() {
            foreach(GameObject obj in brows) {
                obj.SetActive(false);
            }
        }
    }
}
