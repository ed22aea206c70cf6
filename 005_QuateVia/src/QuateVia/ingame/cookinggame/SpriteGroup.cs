/*
 * Shows a set of sprites as a row under this object, then after a delay widens the row while each
 * sprite drifts to its own random height. SetSprites reuses or creates child objects, sizes and
 * tilts them, and sets the timer negative. Update waits out that delay and then interpolates the
 * positions from the timer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.cookinggame
{
	public class SpriteGroup : MonoBehaviour
	{
		[SerializeField]
		private float horizontalSpreadStart = 1, horizontalSpreadEnd = 2;

		[SerializeField]
		private GameObject spriteModel;

		[SerializeField]
		private float spriteSize = 1, spreadDuration = 1, spreadDelay = 1;

		private List<Transform> children = new List<Transform>();
		private List<float> childOffset = new List<float>();
		private float timer;

		// Update is called once per frame
		void Update()
		{
			timer += Time.deltaTime;

			// A negative timer means the delay is still running; a single sprite stays centred,
			// which also keeps the count-1 divisor nonzero.
			if(children.Count > 1 && timer >= 0)
			{
				float t =  timer / spreadDuration;
				// Mathf.Lerp clamps t, so after spreadDuration the row holds at
				// horizontalSpreadEnd with full vertical offsets.
				float sp = Mathf.Lerp(horizontalSpreadStart, horizontalSpreadEnd, t);
				for(int i=0; i<children.Count; i++)
				{
					// Four children give pct 0, 1/3, 2/3 and 1, spacing them evenly from -sp to
					// sp.
					float pct = (float)i/(children.Count-1);
					children[i].localPosition = new Vector3(Mathf.Lerp(-sp, sp, pct), 
					Mathf.Lerp(0, childOffset[i], t), 
					0);
				}
			}
		}

		public void SetSprites(List<Sprite> sprites)
		{
			timer = -spreadDelay;
			while(transform.childCount < sprites.Count)
			{
				Instantiate(spriteModel, transform);
			}
			for(int i=0; i<transform.childCount; i++)
			{
				// Extra children are hidden rather than destroyed, so a later, larger set can
				// reuse them.
				transform.GetChild(i).gameObject.SetActive( i < sprites.Count);
			}
			children.Clear();
			childOffset.Clear();
			for(int i=0; i<sprites.Count; i++)
			{
				var child = transform.GetChild(i);
				children.Add(child);
				childOffset.Add(Random.Range(-2f, 2f));
				child.GetComponent<SpriteRenderer>().sprite = sprites[i];
				if(sprites.Count > 1)
				{
					
					float pct = (float)i/(sprites.Count-1);
					child.localPosition = new Vector3(Mathf.Lerp(-horizontalSpreadStart, horizontalSpreadStart, pct), 
					0, 
					0);
				}
				else
				{
					child.localPosition = Vector3.zero;
				}

				AutoRotation auto = child.GetComponent<AutoRotation>();
				child.localEulerAngles = new Vector3(0,0,Random.Range(-15f,15f));
				if(auto != null)
				{
					auto.autoRotationSpeed  = new Vector3(0,0,Random.Range(-15f,15f));
				}
			
				// Scales the larger bounds side to spriteSize: bounds of 2 by 0.5 with a size of 1
				// give a scale of 0.5.
				float scale = spriteSize/Mathf.Max(sprites[i].bounds.size.x, sprites[i].bounds.size.y);
				child.localScale = new Vector3(scale, scale, scale);
			}
		}
	}
}
