using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class TextComponentExtension
{
    private const string EXTENSION_TEXT_SETTER_NAME = "SetText";
    private const string EXTENSION_TEXT_GETTER_NAME = "GetText";

    private const string EXTENSION_ALPHA_SETTER_NAME = "SetAlpha";
    private const string EXTENSION_ALPHA_GETTER_NAME = "GetAlpha";

    /// <summary>
    /// When an object holds several supported components, the type that comes first in this list
    /// wins. Its order follows what GetMethods returns.
    /// </summary>
    public static readonly List<Type> supportedComponentTypes;

    static TextComponentExtension()
    {
        if (supportedComponentTypes == null)
        {
            var methods = typeof(TextComponentExtension).GetMethods(BindingFlags.Static | BindingFlags.Public);
            supportedComponentTypes = new List<Type>();

            foreach (var m in methods)
            {
                if (IsValidMethod(m))
                {
                    // The first parameter is the extended component type. For example,
                    // SetAlpha(this TMP_Text, float) adds TMP_Text. Contains keeps each type once,
                    // even though its Set and Get overloads both name it.
                    var pType = m.GetParameters()[0].ParameterType;
                    if (!supportedComponentTypes.Contains(pType))
                    {
                        supportedComponentTypes.Add(pType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Accepts methods that have parameters and start with Set or Get. Names containing Generic,
    /// Setter or Getter are rejected, which keeps GetTextSetter, GetTextAlphaGetter and the like
    /// from adding GameObject to the list. The Try helpers fail the prefix test.
    /// </summary>
    private static bool IsValidMethod(MethodInfo method)
    {
        if (method.GetParameters().Length == 0) return false;

        var name = method.Name;
        
        if ((name.StartsWith("Set", StringComparison.Ordinal) || name.StartsWith("Get", StringComparison.Ordinal)) && !name.Contains("Generic") && !name.Contains("Setter") && !name.Contains("Getter"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Tries each supported type in list order and returns the first setter found. It returns null
    /// when the object has none of those components.
    /// </summary>
    private static Action<T> GetSetterGeneric<T>(this GameObject gameObject, string setterName)
    {
        foreach (Type t in supportedComponentTypes)
        {
            var setter = GetSetterGeneric<T>(gameObject, t, setterName);
            if (setter != null)
            {
                return setter;
            }
        }

        return null;
    }

    private static Func<T> GetGetterGeneric<T>(this GameObject gameObject, string getterName)
    {
        foreach (Type t in supportedComponentTypes)
        {
            var getter = GetGetterGeneric<T>(gameObject, t, getterName);
            if (getter != null)
            {
                return getter;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null only when the object lacks a component of type t. Otherwise the overload taking
    /// (t, T) is resolved once here, and the returned delegate reuses it along with the component
    /// captured at this call.
    /// </summary>
    private static Action<T> GetSetterGeneric<T>(this GameObject gameObject, Type t, string setterName)
    {
        var component = gameObject.GetComponent(t);
        if (component != null)
        {
            MethodInfo setMethod = typeof(TextComponentExtension).GetMethod(setterName, new[] { t, typeof(T) });
            return (T value) =>
            {
                // The target is null because the extension method is static; the component is
                // passed as its first argument.
                setMethod.Invoke(null, new object[] { component, value });
            };
        }

        return null;
    }

    private static Func<T> GetGetterGeneric<T>(this GameObject gameObject, Type t, string getterName)
    {
        var component = gameObject.GetComponent(t);
        if (component != null)
        {
            var getMethod = typeof(TextComponentExtension).GetMethod(getterName, new[] { t });
            if (getMethod == null) return null;
            return () =>
            {
                // Invoke returns object, so a float result is unboxed back through this cast.
                return (T)getMethod.Invoke(null, new object[] { component });
            };
        }

        return null;
    }

    /// <summary>
    /// Returns true only when a setter was found and ran without throwing. Exceptions raised
    /// through Invoke arrive wrapped in TargetInvocationException and are logged, not rethrown.
    /// </summary>
    private static bool TrySetValueGeneric<T>(this GameObject gameObject, string setterName, T value)
    {
        try
        {
            var setter = GetSetterGeneric<T>(gameObject, setterName);
            if (setter != null)
            {
                setter(value);
                return true;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return false;
    }

    private static bool TryGetValueGeneric<T>(this GameObject gameObject, string getterName, out T result)
    {
        try
        {
            Func<T> getter = GetGetterGeneric<T>(gameObject, getterName);
            if (getter != null)
            {
                result = getter.Invoke();
                return true;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // On any failure the caller gets default: null for string, 0 for float.
        result = default(T);
        return false;
    }

    /// <summary>
    /// The returned delegate stays bound to the component present at this call; it is null if the
    /// object has no supported component.
    /// </summary>
    public static Action<float> GetTextAlphaSetter(this GameObject gameObject)
    {
        return gameObject.GetSetterGeneric<float>(EXTENSION_ALPHA_SETTER_NAME);
    }

    public static bool TrySetTextAlpha(this GameObject gameObject, float alpha)
    {
        return gameObject.TrySetValueGeneric<float>(EXTENSION_ALPHA_SETTER_NAME, alpha);
    }

    public static void SetAlpha(this TextMesh component, float alpha)
    {
        // Color is a struct returned by value, so the whole colour is rebuilt with the RGB kept
        // and only alpha replaced.
        component.color = new Color(component.color.r, component.color.g, component.color.b, alpha);
    }

    public static void SetAlpha(this Text component, float alpha)
    {
        component.color = new Color(component.color.r, component.color.g, component.color.b, alpha);
    }

    public static void SetAlpha(this Button component, float alpha)
    {
        // The first Text on the button or its children is used. A button without one is left
        // alone.
        var text = component.GetComponentInChildren<Text>();
        if (text != null)
        {
            text.SetAlpha(alpha);
        }
    }

    public static void SetAlpha(this TMP_Text component, float alpha)
    {
        // TMP_Text exposes alpha directly, so no colour rebuild is needed.
        component.alpha = alpha;
    }

    public static Action<string> GetTextSetter(this GameObject gameObject)
    {
        return gameObject.GetSetterGeneric<string>(EXTENSION_TEXT_SETTER_NAME);
    }

    public static bool TrySetText(this GameObject gameObject, string text)
    {
        return gameObject.TrySetValueGeneric<string>(EXTENSION_TEXT_SETTER_NAME, text);
    }

    public static void SetText(this TextMesh component, string text)
    {
        component.text = text;
    }

    public static void SetText(this Text component, string text)
    {
        component.text = text;
    }

    public static void SetText(this Button component, string text)
    {
        var t = component.GetComponentInChildren<Text>();
        if (t != null)
        {
            t.SetText(text);
        }
    }

    public static void SetText(this TMP_Text component, string text)
    {
        component.text = text;
    }

    public static void SetText(this TouchTooltipTrigger component, string text)
    {
        // The string goes into the trigger's tooltipText field.
        component.tooltipText = text;
    }

    public static Func<string> GetTextGetter(this GameObject gameObject)
    {
        return gameObject.GetGetterGeneric<string>(EXTENSION_TEXT_GETTER_NAME);
    }

    public static bool TryGetText(this GameObject gameObject, out string text)
    {
        return gameObject.TryGetValueGeneric<string>(EXTENSION_TEXT_GETTER_NAME, out text);
    }

    public static string GetText(this TextMesh component)
    {
        return component.text;
    }

    public static string GetText(this Text component)
    {
        return component.text;
    }

    public static string GetText(this Button component)
    {
        var t = component.GetComponentInChildren<Text>();
        if (t != null)
        {
            return t.GetText();
        }
        // A button without a child Text yields null rather than an error.
        return null;
    }

    public static Func<float> GetTextAlphaGetter(this GameObject gameObject)
    {
        return gameObject.GetGetterGeneric<float>(EXTENSION_ALPHA_GETTER_NAME);
    }

    public static bool TryGetTextAlpha(this GameObject gameObject, out float alpha)
    {
        return gameObject.TryGetValueGeneric<float>(EXTENSION_ALPHA_GETTER_NAME, out alpha);
    }

    public static float GetAlpha(this TextMesh component)
    {
        return component.color.a;
    }

    public static float GetAlpha(this Text component)
    {
        return component.color.a;
    }

    public static float GetAlpha(this Button component)
    {
        var text = component.GetComponentInChildren<Text>();
        if (text != null)
        {
            return text.GetAlpha();
        }
        // Unlike GetText, a button without a child Text throws here. TryGetTextAlpha logs this and
        // reports false.
        throw new Exception("Unabled to find subcomponent " + typeof(Text) + " in " + component.ToString());
    }

    public static float GetAlpha(this TMP_Text component)
    {
        return component.alpha;
    }

}
