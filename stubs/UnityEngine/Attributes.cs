// Stand-in for the Unity engine's script attributes (inspector hints change nothing here;
// SerializeField marks a private field as serialized for Instantiate and the placeholders,
// RequireComponent makes AddComponent add the required component first) and the immediate-mode
// GUI, which has no screen here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class SpaceAttribute : Attribute
	{
		public SpaceAttribute(float height)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class HelpURLAttribute : Attribute
	{
		public HelpURLAttribute(string url)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}

		public Type m_Type0;
	}

	/// <summary>Immediate-mode GUI: there is no screen to click here, so no button is ever pressed.</summary>
	public static class GUI
	{
		public static bool Button(Rect position, string text) => false;
	}
}
