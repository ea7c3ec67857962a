using UnityEngine;

/// <summary>
/// Sends a star from a collected piece to its goal on the task panel; the level is judged only
/// once every star has arrived.
/// </summary>
public class TaskStarEmmiter : MonoBehaviour
{
    private int _starsInFlight;

    public void Emmit(Vector3 from, Vector3 target)
    {
        var go = new GameObject("EmmitedStar");
        go.SetActive(false);
        var star = go.AddComponent<EmmitedStar>();
        go.transform.parent = transform;
        go.transform.position = from;
        go.SetActive(true);
        _starsInFlight++;
        star.Init(target, this);
    }

    public void ReportStarFinished()
    {
        _starsInFlight--;
    }

    public int GetStarsInFlight()
    {
        return _starsInFlight;
    }
}
