/*
 * Plays the ending once the digger stops. It makes sure the cell under the center holds a diggable
 * block and puts a diamond behind it. The digger then digs down through that cell, and the diamond
 * is tweened toward the camera while the avatar smiles and dances. The coroutine lasts as long as
 * the wait for the digger, plus diamondEndGrowthTime, plus one more second.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.ingame.digging {
    public class DiggingGameCinematic : MonoBehaviour {

        ////////////////////
        // CINEMATIC
        ////////////

        public GameObject diamondPrefab;
        /// <summary>
        /// diamondEndScale is the diamond's final uniform scale and diamondEndGrowthTime the
        /// duration of its growth tween; the other timings are fractions of that duration.
        /// </summary>
        public float diamondEndScale;
        public float diamondEndGrowthTime;
        private GameObject diamond;

        public IEnumerator EndCinematic(DiggingGame module) {
            // Polls each frame until the digger is no longer active.
            while (module.digger.IsActive) {
                yield return null;
            }

            // The target is the cell one row below the center; an existing diggable block there is
            // reused, otherwise a foreground block is created.
            var endBlockGroup = module.blocks.Grid.GetBlockGroup(module.blocks.Center.row + 1, module.blocks.Center.column);
            var endBlock = module.blocks.GetBlock<DiggableBlock>(endBlockGroup);
            if (endBlock == null) {
                endBlock = module.blocks.CreateForegroundBlock(endBlockGroup);
            }

            // A second foreground block goes two rows below the center and is recycled once the
            // digger has moved through.
            var extraEndBlock = module.blocks.CreateForegroundBlock(module.blocks.Grid.GetBlockGroup(module.blocks.Center.row + 2, module.blocks.Center.column));

            // Create diamond
            diamond = Instantiate(diamondPrefab);
            diamond.transform.SetParent(module.blocks.transform);
            // The prefab's own scale is multiplied by the cell height.
            diamond.transform.localScale = diamond.transform.localScale * module.blocks.Grid.BlockSize.y;
            // Placed 0.25 units along +z, behind the block, and half a cell lower.
            diamond.transform.position = endBlock.transform.position + Vector3.forward * 0.25f + Vector3.down * module.blocks.Grid.BlockSize.y * 0.5f;
            diamond.SetActive(true);

            yield return StartCoroutine(module.digger.MoveThrough(endBlock.transform.parent, DigStep.Down, true));

            extraEndBlock.Recycle();

            module.avatarScript.LookAt(diamond.transform);
            module.avatarScript.Smile();

            diamond.GetComponent<Diamond>().GrowHighlights(diamondEndGrowthTime / 2);

            Vector3 camPosition = Camera.main.transform.position;
            // Moves to the camera's x and y but keeps the diamond's own z.
            GoKitLite.instance.positionTo(diamond.transform, diamondEndGrowthTime, new Vector3(camPosition.x, camPosition.y, diamond.transform.position.z))
                .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
            GoKitLite.instance.scaleTo(diamond.transform, diamondEndGrowthTime, Vector3.one * diamondEndScale)
                .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

            // Animate diamond from below
            for (int i = 0; i < diamond.transform.childCount; i++)
            {
                Transform child = diamond.transform.GetChild(i);
                // The child named Model is turned to -100 degrees on x and raised to y 0.05; every
                // other child slides back to its local x and y origin, each keeping its z.
                if (child.name == "Model")
                {
                    GoKitLite.instance.localRotationTo(child, diamondEndGrowthTime, Vector3.right * -100f)
                        .setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);

                    GoKitLite.instance.localPositionTo(child, diamondEndGrowthTime, new Vector3(0, 0.05f, child.transform.localPosition.z))
                        .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
                }
                else
                {
                    GoKitLite.instance.localPositionTo(child, diamondEndGrowthTime, new Vector3(0, 0, child.transform.localPosition.z))
                        .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
                }
            }

            // With a growth time of 2 seconds, the highlights grow over 1 second, the dance and
            // music start at 0.5 seconds, the spin starts at 2 seconds and the coroutine ends at 3
            // seconds.
            yield return new WaitForSeconds(diamondEndGrowthTime / 4f);
            module.PlayVictorySequence(true, module.avatarScript.avatarAnimator, "Dance", false);
            module.sounds.PlayDiamondFoundMusic();

            yield return new WaitForSeconds(3 * diamondEndGrowthTime / 4f);
            // Spins the first child to 150 degrees on z over 4 seconds with linear easing.
            GoKitLite.instance.localRotationTo(diamond.transform.GetChild(0), 4f, new Vector3(0, 0, 150f), true)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

            yield return new WaitForSeconds(1);
        }
    }
}
