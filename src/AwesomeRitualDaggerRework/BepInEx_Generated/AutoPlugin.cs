using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    [System.Diagnostics.Conditional("CodeGeneration")]
    internal sealed class BepInAutoPluginAttribute : Attribute
    {
        public BepInAutoPluginAttribute(string id = null, string name = null, string version = null)
        {
        }
    }
}

namespace AwesomeRitualDaggerRework
{
    partial class Plugin
    {
        /// <summary>The GUID of this plugin instance, as defined in a BepInPlugin attribute.</summary>
        public const string Id = "renvera.awesomeritualdaggerrework";
        /// <summary>The name of this plugin instance, as defined in a BepInPlugin attribute.</summary>
        public static string Name => "AwesomeRitualDaggerRework";
        /// <summary>The version of this plugin instance, as defined in a BepInPlugin attribute.</summary>
        public static string Version => "0.1.0";
    }
}
