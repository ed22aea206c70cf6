/*
 * One item of a trial: a letter, word or sentence with its shown text, image and sounds. The name
 * is the item's identity (knowledge, logging, sound lookup); RichText is what is shown and may
 * carry TextMesh Pro tags, which PlainText leaves out. Sounds are looked up on first use from the
 * item's sound folder, under presetSoundName when one is set, else under the name.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using QuateVia.game;
using QuateVia.sound;

namespace QuateVia.adaptation
{
	public class TrialItem
	{
		private static readonly Regex richTag = new Regex("<[^<>]*>");

		public string name;
		public string Image;
		public string presetSoundName;
		public string SoundFolder;
		public ItemType itemType;
		public ItemCase ItemCase;
		public virtual bool isTarget { get; set; }
		public bool canClick = true;
		public int originalIndex = -1;
		public int indexInWordFormingTarget = -1;
		public Vector2 logicalPosition;

		private string richText;
		private string plainText;
		private bool showItemBackground = true;
		private RandomSound[] itemSounds;
		private bool soundsInitialized;

		public TrialItem(string name, string text, string image = null)
		{
			this.name = name;
			RichText = text;
			Image = image;
		}

		public string RichText
		{
			get { return richText; }
			set { richText = value; plainText = value == null ? null : richTag.Replace(value, string.Empty); }
		}

		/// <summary>
		/// RichText without its tags: "c&lt;b&gt;a&lt;/b&gt;t" gives "cat".
		/// </summary>
		public string PlainText { get { return plainText; } }

		public string loggingName { get { return name; } }

		/// <summary>
		/// Looked up on first read when no sound was set or initialised before; null when none was
		/// found.
		/// </summary>
		public RandomSound[] ItemSounds
		{
			get
			{
				if (!soundsInitialized)
				{
					InitItemSound(false);
				}
				return itemSounds;
			}
		}

		public bool HasItemSound { get { return ItemSounds != null && itemSounds.Length > 0; } }

		public RandomSound FirstItemSound { get { return HasItemSound ? itemSounds[0] : null; } }

		/// <summary>
		/// Finds the sound under presetSoundName (or the name) in SoundFolder. Returns false, and
		/// leaves the item without a sound, when there is none; logs that when logErrors is set.
		/// </summary>
		public bool InitItemSound(bool logErrors = true)
		{
			string soundName = presetSoundName ?? name;
			RandomSound sound = FindItemSound(soundName, SoundFolder);
			soundsInitialized = true;
			itemSounds = sound == null ? null : new RandomSound[] { sound };
			if (sound == null && logErrors)
			{
				Debug.LogWarning("No sound found for item '" + soundName + "' in folder '" + SoundFolder + "'");
			}
			return sound != null;
		}

		public void SetItemSound(params RandomSound[] sounds)
		{
			itemSounds = sounds;
			soundsInitialized = true;
		}

		/// <summary>
		/// Null or empty soundFolder means the game's default sound folder.
		/// </summary>
		public static RandomSound FindItemSound(string soundName, string soundFolder = null)
		{
			if (string.IsNullOrEmpty(soundName))
			{
				return null;
			}
			if (string.IsNullOrEmpty(soundFolder))
			{
				soundFolder = GameSettings.defaultSoundFolder;
			}
			return ResourceList.Instance.GetRandomSound(soundFolder ?? string.Empty, soundName);
		}

		/// <summary>
		/// Looks the image (the one given, or one named like the item) up in imageFolder and keeps
		/// its resource path when found.
		/// </summary>
		public bool FindImage(string imageFolder)
		{
			string path = ResourceList.Instance.FindImage(imageFolder, string.IsNullOrEmpty(Image) ? name : Image);
			if (path != null)
			{
				Image = path;
			}
			return path != null;
		}

		/// <summary>
		/// A text written with highlight tags, e.g. "c&lt;#FF8000&gt;a&lt;/color&gt;t", keeps them for
		/// showing, while the item is named by its plain text ("cat").
		/// </summary>
		public void ParseHighlight()
		{
			if (richText != null && richText != plainText)
			{
				name = plainText;
			}
		}

		public bool GetShowItemBackground()
		{
			return showItemBackground;
		}

		public void SetShowItemBackground(bool show)
		{
			showItemBackground = show;
		}

		public virtual TrialItem Clone()
		{
			TrialItem clone = (TrialItem)MemberwiseClone();
			if (itemSounds != null)
			{
				clone.itemSounds = (RandomSound[])itemSounds.Clone();
			}
			return clone;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
