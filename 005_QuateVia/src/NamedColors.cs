/*
 * Asset holding a list of named colours, looked up case-insensitively by name or synonym, with an
 * optional brighten or darken modifier taken from the front of a descriptor.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * Utility object to contain named colors.
 */
[CreateAssetMenu( menuName = "Named colors" )]
public class NamedColors : ScriptableObject
{
    /// <summary>
    /// Named color entry. Name is the official name of the color, synonym can be e.g. translation of the name.
    /// </summary>
	[System.Serializable]
	public struct NamedColor
	{
		/// <summary>
		/// Name of the color.
		/// </summary>
		public string name;

		/// <summary>
		/// Synonym for the color.
		/// </summary>
		public string synonym;

		/// <summary>
		/// The actual color.
		/// </summary>
		public Color color;
	}

	public List<NamedColor> colors;

	/// <summary>
	/// Takes the first entry whose name or synonym matches; with no match the result is white, and
	/// a modifier is still applied to it.
	/// </summary>
	public Color GetColor( string name, string modifier = null )
	{
		Color color = Color.white;

		foreach( NamedColor namedColor in colors )
		{
			if( namedColor.name.EqualsIgnoreCase( name ) || namedColor.synonym.EqualsIgnoreCase( name ) )
			{
				color = namedColor.color;
				break;
			}
		}

		if( !string.IsNullOrEmpty( modifier ) )
		{
			// Modifiers shift each RGB channel by 0.25 and clamp, keeping alpha: light on (0.9,
			// 0.5, 0.2) gives (1, 0.75, 0.45). An unrecognised modifier leaves the colour
			// unchanged.
			switch( modifier.ToLowerInvariant() )
			{
				case "bright":
				case "light":
					color = new Color( Mathf.Clamp01( color.r + 0.25f ), Mathf.Clamp01( color.g + 0.25f ), Mathf.Clamp01( color.b + 0.25f ), color.a );
					break;

				case "dark":
				case "dim":
					color = new Color( Mathf.Clamp01( color.r - 0.25f ), Mathf.Clamp01( color.g - 0.25f ), Mathf.Clamp01( color.b - 0.25f ), color.a );
					break;
			}
		}

		return color;
	}

    /**
     * Parses a color descriptor and returns the corresponding Color.
     * Descriptors may include a modifier (e.g., "bright", "dark", "light", or "dim").
     */
	public Color ParseColor( string colorDescriptor )
	{
		int spaceIndex = colorDescriptor.IndexOf( ' ' );

        // No space, or a leading space, means the whole trimmed descriptor is the colour name.
        // Otherwise a first word of bright, light, dark or dim is the modifier and everything after
        // it is the name, so "dark sea green" looks up "sea green" with "dark".
        if ( spaceIndex <= 0 ) {
            return GetColor( colorDescriptor.Trim(), null );
        }
        else
        {
            string modifier = colorDescriptor.Substring( 0, spaceIndex ).Trim();
            string lowerModifier = modifier.ToLowerInvariant();
            if( lowerModifier != "bright" && lowerModifier != "light" && lowerModifier != "dark" && lowerModifier != "dim" )
            {
                return GetColor( colorDescriptor.Trim(), null );
            }
            string color = colorDescriptor.Substring( spaceIndex + 1 ).Trim();

            return GetColor( color, modifier );
        }

	}
}
