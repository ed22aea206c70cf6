/*
 * Holds an integer quest state and, whenever the state is set, fires the UnityEvent at that index,
 * replaying the current state's event on Start. Advancing adds one and either stops at the last
 * event or wraps around when looping. The state is saved as four little-endian bytes, and on load
 * it is range-checked or wrapped before its event runs.
 */
using System;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Maps integers to unity events.
    /// </summary>
    [DisallowMultipleComponent]
    public class ToggleQuest : SaveableScript
    {
        [SerializeField]
        private bool loopEvents;

        public int CurrentState { get; private set; }

        public UnityEvent[] questStateEvents = new UnityEvent[0];

        private void Start()
        {
            SetQuestState(this.CurrentState);
        }

        public void SetQuestState(int value)
        {
            if (Game.IsDebugBuild)
            {
                Debug.Log($"Set toggle quest {name} state to {value}", this);
            }

            this.CurrentState = value;
            // Nothing checks the range here, so value must lie between 0 and Length - 1; Start
            // also needs at least one event because the state begins at 0.
            this.questStateEvents[value].Invoke();
        }

        
        [ContextMenu("Advance state")]
        public void AdvanceQuest()
        {
            if (!loopEvents)
            {
                if (this.CurrentState < this.questStateEvents.Length - 1)
                {
                    SetQuestState(this.CurrentState + 1);
                }
            }
            else
            {
                // Looping wraps around: with three events, state 2 advances to (2 + 1) % 3 = 0.
                SetQuestState((this.CurrentState + 1) % this.questStateEvents.Length);
            }
        }

        #region Serialization

        public override byte[] SerializeBytes()
        {
            var bytes = System.BitConverter.GetBytes(this.CurrentState);
            // Saved bytes are always little-endian, so BitConverter output on a big-endian machine
            // is reversed before it is returned.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            var state = BitConverter.ToInt32(bytes, 0);
            if (!loopEvents)
            {
                // Without looping, an out-of-range saved state is ignored and the current state
                // stays as it is.
                if (state >= 0 && state < this.questStateEvents.Length)
                {
                    SetQuestState(state);
                }
            }
            else
            {
                // With looping, the saved value is wrapped: 5 with three events gives state 2.
                SetQuestState(state % this.questStateEvents.Length);
            }
        }

        #endregion
    }
}
