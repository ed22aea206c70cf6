/*
 * Walks a character between listed points: while it stands still a timer runs, and once a random
 * idle time passes the next point becomes its target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.cookinggame
{
	[RequireComponent(typeof(AvatarAnimationAdjuster))]
	public class SimplePatrol : MonoBehaviour
	{
		[SerializeField]
		private float idleTimeMin = 2, idleTimeMax = 5;
		[SerializeField]
		private bool alwaysTurnWhenIdle = true;
		[SerializeField]
		private List<Vector3> patrolPoints;

		private int currentPoint = 0;
		private AvatarAnimationAdjuster movement;

		private float timer, idleTime;

		// Start is called before the first frame update
		void Start()
		{
			movement = GetComponent<AvatarAnimationAdjuster>();
			// Only the first wait uses idleTimeMax; later waits are drawn between the min and the
			// max.
			idleTime = idleTimeMax;
		}

		// Update is called once per frame
		void Update()
		{
			if(movement != null && !movement.IsMoving && patrolPoints.Count > 0)
			{
				timer += Time.deltaTime;
				if(timer > idleTime)
				{
					timer = 0;
					idleTime = Random.Range(idleTimeMin, idleTimeMax);
					// The pre-increment skips index 0 on the first move, so with three points the
					// targets go 1, 2, 0, 1; the Count check above keeps the modulo off zero.
					movement.targetPosition = patrolPoints[++currentPoint % patrolPoints.Count];
					movement.AllowRotationWhileIdling = alwaysTurnWhenIdle || Random.value > 0.5f;
				}
			}
		}
	}
}
