/*
 * A butterfly with a lives counter shown in a text mesh, carried by a cabbage. Each hit lowers the
 * count, and at exactly zero Selfdestroy reports it to the task controller, spawns the death
 * effect and destroys it. When a move ends with needToMove set, it plays a boom effect and has the
 * field controller spawn cocoons at its coords. It returns to idle when the boom ends.
 */
using UnityEngine;

public class CabbageButterfly : MovingItem
{
    private int butterflyLevel;
    public TextMeshController LivesText;
    public bool needToMove = false;
    public GameObject DeathAnimationPrefab;
    public GameObject IdlePrefab;
    public GameObject FlyPrefab;
    public GameObject BoomPrefab;

    public void SetButterflyLevel(int level)
    {
        butterflyLevel = level;
        RefreshLivesText();
    }

    void RefreshLivesText()
    {
        LivesText.Text = butterflyLevel.ToString();
        LivesText.Commit();
    }

    public void HitButterfly()
    {
        butterflyLevel--;
        RefreshLivesText();
    }

    public bool CheckSelfdestroy()
    {
        // Only exactly zero counts; a count pushed below zero does not trigger removal.
        if (butterflyLevel == 0)
            return true;

        return false;
    }

    public void Selfdestroy()
    {
        MyFieldController.TaskController.ReportCabbageButterflyDestroyed(this);
        // Effects are placed 15 units lower on z than the butterfly.
        Instantiate(DeathAnimationPrefab, new Vector3(transform.position.x, transform.position.y, transform.position.z - 15), Quaternion.identity);
        Destroy(gameObject);
    }

    protected override void OnMoveFinished()
    {
        if (needToMove)
        {
            RefreshAnimation(CabbageButterflyAnimationState.Boom);
            var boomAnim = Instantiate(BoomPrefab, new Vector3(transform.position.x, transform.position.y, transform.position.z - 15), Quaternion.identity);
            var boomAnimationController = boomAnim.GetComponent<CabbageButterflyBoom>();
            System.Action setAnimationIdle = null;
            // This one-shot handler removes itself from the boom's event, so idle is restored once
            // per boom.
            setAnimationIdle = ()=>
            {
                
                boomAnimationController.OnAnimationEnd -= setAnimationIdle;
                RefreshAnimation(CabbageButterflyAnimationState.Idle);
            };

            boomAnimationController.OnAnimationEnd += setAnimationIdle;
            MyFieldController.SpawnCocoons(Coords);
            // Cleared so that later moves end without another boom.
            needToMove = false;
        }
        base.OnMoveFinished();
    }

    public void RefreshAnimation(CabbageButterflyAnimationState currentState)
    {
        switch(currentState)
        {
            case CabbageButterflyAnimationState.Idle:
                IdlePrefab.SetActive(true);
                FlyPrefab.SetActive(false);
                break;
            case CabbageButterflyAnimationState.Fly:
                IdlePrefab.SetActive(false);
                FlyPrefab.SetActive(true);
                break;
            case CabbageButterflyAnimationState.Boom:
                IdlePrefab.SetActive(false);
                FlyPrefab.SetActive(false);
                break;
        }
    }
}
