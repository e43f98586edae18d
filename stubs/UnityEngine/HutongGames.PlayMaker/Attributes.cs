// Stand-in for the PlayMaker plug-in's editor attributes (the plug-in is not available here).
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>The menu an action is listed under in the editor.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category)
        {
        }
    }

    /// <summary>The type an FSM variable field holds (for an FsmEnum, the enum type).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ObjectTypeAttribute : Attribute
    {
        public ObjectTypeAttribute(Type objectType)
        {
        }
    }

    /// <summary>The help text of a field in the editor.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
        }
    }
}
