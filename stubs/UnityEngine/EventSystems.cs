// Stand-in for the Unity engine's UnityEngine.EventSystems namespace, which one file imports but
// whose members nothing calls: the base interface of its event handlers.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}
}
