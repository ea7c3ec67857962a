using UnityEngine;

/// <summary>
/// Shows the state of a wall post started from a window: the progress mark while the post is
/// running, then the done mark if it succeeded. A failed post only hides the progress mark, so
/// the share can be tried again.
/// </summary>
public class BaseShareIndication : MonoBehaviour
{
    [SerializeField] protected GameObject _progress;
    [SerializeField] protected GameObject _done;

    public virtual void StartShare()
    {
        _progress.SetActive(true);
        _done.SetActive(false);
    }

    public virtual void OnShareFinished(bool success)
    {
        _progress.SetActive(false);
        _done.SetActive(success);
    }
}
