/*
 * Base for picture-PIN dialogs that either set or verify a passcode. Init clears the listener,
 * derives a seed and has the subclass shuffle its images. Passcodes built through
 * GetPassCodeBuilder start with the PIN type number and an underscore, which GetPINTypeForPassCode
 * reads back. Cancel reports null to the listener once.
 */
using QuateVia.player;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{

    public abstract class PINBaseMenu : BaseMenu
    {

        public delegate void CodeAppliedDelegate(string code);

        public enum DialogPurpose
        {
            SetPassCode,
            VerifyPassCode
        };

        [Header("PIN code base menu")]
        [SerializeField]
        protected SpriteCollection spriteCollection;
        [SerializeField]
        protected Button doneButton;

        public DialogPurpose dialogPurpose { get; set; }
        public PINType pinType;
        public CodeAppliedDelegate codeAppliedListener;
        public string PassCodeToVerify { get; set; }

        /// <summary>
        /// The seed used for PIN randomization - uses player's unique id.
        /// </summary>
        protected long seed;


        internal virtual void Init(long seed, string caption)
        {
            // Clearing here drops any listener from an earlier showing, so callers must set
            // codeAppliedListener after Init.
            codeAppliedListener = null;

            // Integer division, so any input below 10000000 gives a seed of zero, which GetRandom
            // then replaces.
            this.seed = seed / 10000000;

            Debug.Log("Using PIN seed " + this.seed);
            RandomizeImages();
        }

        protected abstract void RandomizeImages();

        private StringBuilder sb;

        public virtual void Cancel()
        {
            BackToPreviousMenu();
            if (codeAppliedListener != null)
            {
                // Null marks a cancel rather than an applied code; the listener is cleared so a
                // later Cancel cannot report twice.
                codeAppliedListener.Invoke(null);
                codeAppliedListener = null;
            }
        }

        public abstract void Apply();

        /// <summary>
        /// Start a new passcode & return a string builder for it
        /// </summary>
        /// <returns>String builder already containing PIN type</returns>
        protected StringBuilder GetPassCodeBuilder()
        {
            // One builder is reused, and resetting Length discards the previous passcode, so a
            // result must be taken with ToString before the next call.
            if (sb == null)
                sb = new StringBuilder();
            else
                sb.Length = 0;
            sb.Append((int)pinType);
            sb.Append('_');
            return sb;
        }

        /// <summary>
        /// Gets the Random instance used for PIN generation. Ensures the seed has been set correctly.
        /// </summary>
        /// <returns>Random to use for PIN generation</returns>
        protected System.Random GetRandom()
        {
            if (seed == 0 && PlayerHandler.CurrentPlayer != null)
                seed = PlayerHandler.CurrentPlayer.createdTimeStamp.Ticks;
            // The same seed always yields the same Random sequence, so the image order repeats for
            // the same seed. The modulo keeps the value within int range before the cast.
            return new System.Random((int)(seed % int.MaxValue));
        }

        /// <summary>
        /// Gets the menu prefab name for PIN type.
        /// </summary>
        /// <param name="pinType">Type of the pin.</param>
        /// <returns>The menu name for prefab</returns>
        public static string GetMenuPrefabForPINType(PINType pinType)
        {
            switch (pinType)
            {
                case PINType.Default:
                    return "PlayerCodeDialog";
                case PINType.HousePassCode:
                    return "HousePassCode";
                default:
                    Debug.LogError("Unsupported PIN type: " + pinType + ", no menu to handle that!");
                    break;
            }
            return null;
        }

        /// <summary>
        /// Converts a passcode to the PIN type.
        /// </summary>
        /// <param name="passCode">The pass code.</param>
        /// <returns></returns>
        public static PINType GetPINTypeForPassCode(string passCode)
        {
            PINType pintype = PINType.Default;
            if (passCode.Contains("_"))
            {
                // Reads only the first character as a digit, matching the "type_" prefix from
                // GetPassCodeBuilder: "1_..." gives type 1. Codes without an underscore count as
                // Default.
                pintype = (PINType)(passCode[0] - '0');
            }
            return pintype;
        }
    }
}
