// Stand-in for DevExpress WinForms controls: skins and look-and-feel reduced to one fixed dark palette.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace DevExpress.Skins
{
    /// <summary>The one palette every stand-in control paints with (the program's dark skin).</summary>
    public static class SkinPalette
    {
        public static readonly Color Back = Color.FromArgb(45, 45, 48);
        public static readonly Color EditBack = Color.FromArgb(37, 37, 38);
        public static readonly Color Fore = Color.FromArgb(241, 241, 241);
        public static readonly Color Border = Color.FromArgb(67, 67, 70);
        public static readonly Color Button = Color.FromArgb(62, 62, 66);
        public static readonly Color Highlight = Color.FromArgb(0, 122, 204);
        public static readonly Color StatusBar = Color.FromArgb(0, 122, 204);
    }

    public class SkinColor
    {
        public Color BackColor { get; set; }
    }

    public class SkinPaddingEdges
    {
        public int All { get; set; }
    }

    public class SkinElement
    {
        internal SkinElement(Color back) { Color.BackColor = back; }
        public SkinColor Color { get; } = new SkinColor();
        public SkinPaddingEdges ContentMargins { get; } = new SkinPaddingEdges();
    }

    public class Skin
    {
        readonly Dictionary<string, SkinElement> elements = new Dictionary<string, SkinElement>();

        public SkinElement this[string name]
        {
            get
            {
                if (!elements.TryGetValue(name, out SkinElement e))
                    elements[name] = e = new SkinElement(name == BarSkins.SkinStatusBar ? SkinPalette.StatusBar : SkinPalette.Back);
                return e;
            }
        }
    }

    public static class BarSkins
    {
        public static string SkinStatusBar = "StatusBar";
        static readonly Skin skin = new Skin();
        public static Skin GetSkin(LookAndFeel.UserLookAndFeel lookAndFeel) { return skin; }
    }

    public static class FormSkins
    {
        public static string SkinFormCaption = "FormCaption";
        static readonly Skin skin = new Skin();
        public static Skin GetSkin(LookAndFeel.UserLookAndFeel lookAndFeel) { return skin; }
    }

    /// <summary>Keeps the names of registered skins; a skin assembly names its skins in a SkinInfo1 string array.</summary>
    public class SkinManager
    {
        public static SkinManager Default { get; } = new SkinManager();

        public List<string> SkinNames { get; } = new List<string> { "DevExpress Style", "Visual Studio 2013 Dark" };

        public static void EnableFormSkins() { }

        public void RegisterAssembly(Assembly assembly)
        {
            foreach (Type t in assembly.GetTypes())
            {
                PropertyInfo p = t.GetProperty("SkinInfo1");
                if (p == null || p.PropertyType != typeof(string[]) || t.GetConstructor(Type.EmptyTypes) == null) continue;
                var info = (string[])p.GetValue(Activator.CreateInstance(t));
                if (info.Length > 0 && !SkinNames.Contains(info[0])) SkinNames.Add(info[0]);
            }
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, WindowsXP, Skin }

    /// <summary>Skin name and style; every skin paints with the one palette.</summary>
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

        public string SkinName { get; set; } = "DevExpress Style";
        public LookAndFeelStyle Style { get; set; } = LookAndFeelStyle.Skin;
        public bool UseDefaultLookAndFeel { get; set; } = true;

        public void Assign(UserLookAndFeel other)
        {
            SkinName = other.SkinName; Style = other.Style; UseDefaultLookAndFeel = other.UseDefaultLookAndFeel;
        }
    }
}

namespace DevExpress.UserSkins
{
    public static class BonusSkins
    {
        public static void Register() { }
    }
}
