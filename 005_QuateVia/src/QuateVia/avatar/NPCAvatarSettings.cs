/*
 * Holds a non-player avatar's look: gender, colours, equipped item IDs and new-model head, ear and
 * eyebrow choices. The gender, colour and item setters store the value and raise the matching
 * event with true. The head, ear and eyebrow setters instead apply the choice to the model through
 * UpdateModels. UpdateModels activates the chosen parts on the model's NewAvatarCustomization,
 * reapplies hair colour when the eyebrows change, and rebinds expression skins when the head or
 * eyebrows change.
 */
using Candlelight;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.avatar
{
    /// <summary>
    /// An avatar customization component that world objects can be used
    /// set the world object's avatar's customization settings.
    /// </summary>
    [System.Serializable]
    public class NPCAvatarSettings : MonoBehaviour, IAvatarCustomization
    {

        /// <summary>
        /// Raised with true by the Gender setter. The CallOn methods skip the call when nobody has
        /// subscribed.
        /// </summary>
        public event BaseAvatar.AvatarChangedListener genderChangedListener;

        protected void CallOnGenderChange()
        {
            if (genderChangedListener != null)
            {
                genderChangedListener(true);
            }
        }

        /// <summary>
        /// Shared by every colour setter and NewSkinColorPrefabID, so each single colour change
        /// raises it once.
        /// </summary>
        public event BaseAvatar.AvatarChangedListener colorChangedListener;

        protected void CallOnColorChange()
        {
            if (colorChangedListener != null)
            {
                colorChangedListener(true);
            }
        }

        /// <summary>
        /// Raised only by SetEquippedItems. Changing the list returned by GetEquippedItems does not
        /// raise it.
        /// </summary>
        public event BaseAvatar.AvatarChangedListener itemsChangedListener;

        protected void CallOnItemChange()
        {
            if (itemsChangedListener != null)
            {
                itemsChangedListener(true);
            }
        }

        /// <summary>
        /// PropertyBackingField ties each serialized field to its named property, so Inspector
        /// edits go through the setter and its event.
        /// </summary>
        [SerializeField, PropertyBackingField("Gender")]
        private player.Gender _gender;
        [SerializeField, PropertyBackingField("SkinColor")]
        private Color _skinColor = new Color32(208, 169, 98, 255);
        /// <summary>
        /// Unlike its neighbours, this field is private without SerializeField, so Unity does not
        /// save it and it starts at 0 on load.
        /// </summary>
        private int _newSkinPrefabID = 0;
        [SerializeField, PropertyBackingField("HairColor")]
        private Color _hairColor = new Color32(49, 25, 0, 255);
        [SerializeField, PropertyBackingField("EyeColor")]
        private Color _eyeColor = new Color32(111, 115, 206, 255);
        [SerializeField, PropertyBackingField("ClothesColor")]
        private Color _clothesColor = Color.blue;
        [SerializeField, PropertyBackingField("PantsColor")]
        private Color _pantsColor = Color.red;
        [SerializeField, PropertyBackingField("HatColor")]
        private Color _hatColor = Color.blue;
        [SerializeField, PropertyBackingField("ShoeColor")]
        private Color _shoeColor = Color.blue;
        [SerializeField, PropertyBackingField("EquippedItems")]
        private List<int> _equippedItems = new List<int>();

        public const int NUM_HEADS = 6;
        public const int NUM_EARS = 5;
        public const int NUM_EYEBROWS = 6;

        [Header("New avatar customization")]
        [SerializeField, PropertyBackingField("HeadModel")]
        private HeadModel _headModel;
        [SerializeField, PropertyBackingField("EarsModel")]
        private EarModel _earsModel;
        [SerializeField, PropertyBackingField("EyeBrowsModel")]
        private EyeBrowModel _eyeBrowsModel;

        /// <summary>
        /// Gets and sets the character gender
        /// </summary>
        public player.Gender Gender
        {
            get => _gender;
            set
            {
                _gender = value;
                CallOnGenderChange();
            }
        }

        /// <summary>
        /// Gets and sets the skin color using a hue skin sprite
        /// </summary>
        public Color SkinColor
        {
            get => _skinColor;
            set
            {
                _skinColor = value;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Raises the colour event, like the colour properties do.
        /// </summary>
        public int NewSkinColorPrefabID
        {
            get { return _newSkinPrefabID; }
            set
            {
                _newSkinPrefabID = value;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Gets and sets the hair color using a hue hair sprite
        /// </summary>
        public Color HairColor
        {
            get => _hairColor;
            set
            {
                _hairColor = value;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Gets and sets the eye color using a hue eye sprite
        /// </summary>
        public Color EyeColor
        {
            get => _eyeColor;
            set
            {
                _eyeColor = value;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Gets sets the clothes color
        /// </summary>
        public Color ClothesColor
        {
            get => _clothesColor;
            set
            {
                _clothesColor = value;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Gets sets the pants color
        /// </summary>
        public Color PantsColor
        {
            get => _pantsColor;
            set
            {
                _pantsColor = value;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Gets and sets the hat color if a hat is add
        /// </summary>
        public Color HatColor
        {
            get => _hatColor;
            set
            {
                _hatColor = value;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Gets and sets the shoe color if a shoe is add
        /// </summary>
        public Color ShoeColor
        {
            get => _shoeColor;
            set
            {
                _shoeColor = value;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<int> GetEquippedItems()
        {
            return _equippedItems;
        }

        /// <summary>
        /// Stores the caller's list as given, so the caller's later changes show here without an
        /// event.
        /// </summary>
        public void SetEquippedItems(List<int> items)
        {
            _equippedItems = items;
            CallOnItemChange();
        }

        /// <summary>
        /// Setting any of the three face parts stores the value and reapplies all three through
        /// UpdateModels.
        /// </summary>
        public HeadModel HeadModel
        {
            get => _headModel;
            set
            {
                _headModel = value;
                UpdateModels();
            }
        }

        public EarModel EarsModel
        {
            get => _earsModel;
            set
            {
                _earsModel = value;
                UpdateModels();
            }
        }

        public EyeBrowModel EyeBrowsModel
        {
            get => _eyeBrowsModel;
            set
            {
                _eyeBrowsModel = value;
                UpdateModels();
            }
        }

        /// <summary>
        /// Needs a BaseAvatar on this object and its model instance. Without them, values are only
        /// stored and reach the model on a later setter call.
        /// </summary>
        private void UpdateModels()
        {
            BaseAvatar avatar = GetComponent<BaseAvatar>();

            if(avatar == null || avatar.ModelInstance == null)
            {
                return;
            }

            NewAvatarCustomization customization = avatar.ModelInstance.GetComponent<NewAvatarCustomization>();

            if (customization != null)
            {
                GameObject oldHead = customization.GetActiveHead();
                // Each enum's underlying int is passed as the part index to activate.
                customization.ActivateHead((int)HeadModel);
                customization.ActivateEars((int)EarsModel);

                GameObject oldEyebrow = customization.GetActiveBrows();
                customization.ActivateBrows((int)EyeBrowsModel);

                // Hair colour is applied again when a different eyebrow object becomes active.
                if (oldEyebrow != customization.GetActiveBrows())
                {
                    avatar.UpdateHairColor();
                }

                // A changed head or eyebrow object means expressions must drive the new
                // SkinnedMeshRenderers, so SetupSkins receives the active head and brows.
                if (oldHead != customization.GetActiveHead() || oldEyebrow != customization.GetActiveBrows())
                {
                    NewAvatarExpressions facialExpressions = avatar.GetComponent<NewAvatarExpressions>();
                    if (facialExpressions != null)
                    {
                        var currentExpression = facialExpressions.CurrentExpression;
                        facialExpressions.SetupSkins(customization.GetActiveHead().GetComponent<SkinnedMeshRenderer>(), customization.GetActiveBrows().GetComponent<SkinnedMeshRenderer>());
                    }
                }
            }
        }
    }
}
