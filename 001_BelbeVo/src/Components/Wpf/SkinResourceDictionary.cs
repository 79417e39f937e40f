/*
 * A resource dictionary whose Source follows skin URIs: setting any of the three skin properties
 * calls UpdateSource, which reads only OrangeSkinSource and loads it as the dictionary's Source.
 */
using System;
using System.Windows;

namespace BelbeVo.Components.Wpf;

public class SkinResourceDictionary : ResourceDictionary
{
    private Uri? _darkSkinSource;
    private Uri? _lightSkinSource;
    private Uri? _orangeSkinSource;

    public Uri? DarkSkinSource
    {
        get => _darkSkinSource;
        set
        {
            _darkSkinSource = value;
            UpdateSource();
        }
    }

    public Uri? LightSkinSource
    {
        get => _lightSkinSource;
        set
        {
            _lightSkinSource = value;
            UpdateSource();
        }
    }

    public Uri? OrangeSkinSource
    {
        get => _orangeSkinSource;
        set
        {
            _orangeSkinSource = value;
            UpdateSource();
        }
    }

    private void UpdateSource()
    {
        var newSource = OrangeSkinSource;

        // A null URI leaves the current Source in place, and the equality check avoids reloading a
        // dictionary that is already loaded.
        if (newSource != null && Source != newSource)
        {
            Source = newSource;
        }
    }
}
