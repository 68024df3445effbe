// Stand-in for UnityEngine's inspector attributes (headless: markers only; see README).
using System;

namespace UnityEngine
{
	public abstract class PropertyAttribute : Attribute { }

	public sealed class HeaderAttribute : PropertyAttribute
	{
		public HeaderAttribute(string header) { }
	}

	public sealed class TooltipAttribute : PropertyAttribute
	{
		public TooltipAttribute(string tooltip) { }
	}

	public sealed class RangeAttribute : PropertyAttribute
	{
		public RangeAttribute(float min, float max) { }
	}

	public sealed class MultilineAttribute : PropertyAttribute { }

	public sealed class TextAreaAttribute : PropertyAttribute { }

	public sealed class HideInInspector : Attribute { }

	// Not enforced: the scene builders add what a script needs.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent) { }
	}

	// Marks a static method that the player calls once at start (Headless.RunStartupMethods).
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}
