/*
 * Runs a sheep that players can't select, which works through a cycle of rules, each lasting some
 * turns and turning clockwise or counterclockwise. SetSheepRules loads the nonzero step counts
 * with their directions and starts the sheep. Each SheepTurn counts one turn down and returns true
 * when the current rule's count runs out. UpdateNextTurn then plays the mix animation and moves on
 * to the next rule, wrapping to the first. A hit stuns the sheep, and its next turn clears the
 * stun instead of counting down. Apart from turns, a timer blinks the sheep and spins its arrow
 * every three to eight seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sheep : SelectableItem {
    public TextMeshController turnsText;
    public GameObject eyelidsGO;
    public GameObject directionArrowGO;
    [SerializeField] private tk2dSpriteAnimator animStunProcess;
    [SerializeField] private tk2dSpriteAnimator animClockWise;
    [SerializeField] private tk2dSpriteAnimator animCounterClockWise;
    [SerializeField] private tk2dSprite idleSprite;
    [SerializeField] private GameObject stunTomatoes;
    /// <summary>
    /// Parallel lists with one entry per rule: how many turns the rule lasts, and whether it turns
    /// clockwise.
    /// </summary>
    private List<int> _sheepStepQuantity;
    private List<bool> _sheepStepDirection;
    /// <summary>
    /// Turns left in the current rule, shown as the number on the sheep.
    /// </summary>
    private int _stepsLeft;
    private int _currentStepNumber;

    /// <summary>
    /// Set by OnDisable, which ends the SheepTime loop.
    /// </summary>
    private bool _sheepIsDead = false;

    private SheepConditions _sheepStatus = SheepConditions.Idle;

    private int _animationDelay;

    public override bool IsCanSelect() {
        return false;
    }

    /// <summary>
    /// Every hit, whether direct, near or centre, only stuns the sheep and reports it to the
    /// destroyer. The sheep stays on the field.
    /// </summary>
    public override void Damage(TilesDestroyer destroyer) {
        _sheepStatus = SheepConditions.Stunned;
        PlayAnimation();
        destroyer.OnSingleTileDamaged(this, false);
    }

    private void DamageFinal(TilesDestroyer destroyer) {
        Destroy(this.gameObject);
        destroyer.ClearMainField(Coords);
    }

    public override void DamageAsNearItem(TilesDestroyer destroyer) {
        Damage(destroyer);
    }

    public override void DamageAsCenter(TilesDestroyer destroyer) {
        Damage(destroyer);
    }

    public void SetSheepRules(int[] quantity, bool[] isClockWise) {
        // The lists are created only when absent or empty, so a call on a sheep that already has
        // rules appends to them.
        if (_sheepStepQuantity == null || _sheepStepQuantity.Count == 0) {
            _sheepStepQuantity = new List<int>();
            _sheepStepDirection = new List<bool>();
        }
        for (int i = 0; i < quantity.Length; i++) {
            // Zero counts are dropped along with their direction, so quantity {2,0,3} keeps rules
            // of 2 and 3. At least one nonzero count is needed, because InitSheep reads element 0.
            if (quantity[i] != 0) {
                _sheepStepQuantity.Add(quantity[i]);
                _sheepStepDirection.Add(isClockWise[i]);
            }
        }
        InitSheep();
    }

    private void InitSheep() {
        // Hides the base sprite, since the sheep is drawn by its idle and animation children.
        MainSprite.enabled = false;
        _sheepStatus = SheepConditions.Idle;
        StartCoroutine(SheepTime());
        UpdateSheepIndicationAndData(true);
    }

    public bool SheepTurn() {
        return UpdateSheepIndicationAndData();
    }

    public bool ClockWiseRotation() {
        return _sheepStepDirection[_currentStepNumber];
    }
    /// <summary>
    /// Обновляет индикацию и данные для хода, а так же реализует ожидание и переключение на следующий шаг поворота. Если значение и положении индикации нужно обновить только для инициализации, то в метод надо передать true.
    /// </summary>
    private bool UpdateSheepIndicationAndData(bool fromStart = false) {
        if (fromStart) {
            _stepsLeft = _sheepStepQuantity[0];
            _currentStepNumber = 0;
        } else {
            // A stunned sheep loses this turn's countdown. The turn only clears the stun and
            // restores the idle look.
            if (_sheepStatus != SheepConditions.Stunned) {
                _stepsLeft--;
            } else if (_sheepStatus == SheepConditions.Stunned) {
                _sheepStatus = SheepConditions.Idle;
                PlayAnimation();
            }
        }
        RefreshVisualData();
        // Reaching zero, for example after two unstunned turns of a rule of 2, starts the switch
        // to the next rule as a coroutine, and the caller gets true at once.
        if (_stepsLeft <= 0) {
            StartCoroutine(UpdateNextTurn());
            return true;
        }
        return false;
    }

    void OnDisable() {
        _sheepIsDead = true;
    }

    private IEnumerator SheepTime() {
        // Random.Range with ints excludes the upper bound, so the delay is 3 to 8 one-second
        // ticks.
        _animationDelay = Random.Range(3, 9);
        while (_sheepIsDead == false) {
            yield return new WaitForSeconds(1f);
            _animationDelay--;
            if (_animationDelay <= 0) {
                RefreshSheepByTimer();
                StartCoroutine(BlinkAnimation());
            }
        }
        yield return null;
    }

    private void RefreshSheepByTimer() {
        _animationDelay = Random.Range(3, 9);
        // Replays the current state's look. In Idle this also stops the other clips.
        PlayAnimation();
    }

    private void PlayAnimation() {
        switch (_sheepStatus) {
            case SheepConditions.Idle:
                idleSprite.gameObject.SetActive(true);
                eyelidsGO.SetActive(true);
                animStunProcess.gameObject.SetActive(false);
                stunTomatoes.SetActive(false);
                animClockWise.gameObject.SetActive(false);
                animCounterClockWise.gameObject.SetActive(false);
                // The idle look uses a static sprite, so the animated clips are stopped as well as
                // hidden.
                StopExscesiveAnimations();
                break;
            case SheepConditions.MixClockWise:
                idleSprite.gameObject.SetActive(false);
                eyelidsGO.SetActive(false);
                animStunProcess.gameObject.SetActive(false);
                stunTomatoes.SetActive(false);
                animClockWise.gameObject.SetActive(true);
                animCounterClockWise.gameObject.SetActive(false);
                animClockWise.PlayFrom(0f);
                break;
            case SheepConditions.MixCounterClockWise:
                idleSprite.gameObject.SetActive(false);
                eyelidsGO.SetActive(false);
                animStunProcess.gameObject.SetActive(false);
                stunTomatoes.SetActive(false);
                animClockWise.gameObject.SetActive(false);
                animCounterClockWise.gameObject.SetActive(true);
                animCounterClockWise.PlayFrom(0f);
                break;
            case SheepConditions.Stunned:
                idleSprite.gameObject.SetActive(false);
                eyelidsGO.SetActive(false);
                animStunProcess.gameObject.SetActive(true);
                stunTomatoes.SetActive(true);
                animClockWise.gameObject.SetActive(false);
                animCounterClockWise.gameObject.SetActive(false);
                animStunProcess.PlayFrom(0f);
                break;
            default:
                break;
        }
    }

    private void StopExscesiveAnimations() {
        animClockWise.Stop();
        animStunProcess.Stop();
        animCounterClockWise.Stop();
    }

    private IEnumerator BlinkAnimation() {
        // Moves the eyelids to z -2 for 0.4 seconds and then back to 1. The null checks skip this
        // if the eyelids object is gone.
        if (eyelidsGO != null)
            eyelidsGO.transform.localPosition = new Vector3(eyelidsGO.transform.localPosition.x, eyelidsGO.transform.localPosition.y, -2);
        yield return new WaitForSeconds(0.4f);
        if (eyelidsGO != null)
            eyelidsGO.transform.localPosition = new Vector3(eyelidsGO.transform.localPosition.x, eyelidsGO.transform.localPosition.y, 1);
        // Each blink ends by spinning the direction arrow once.
        StartCoroutine(AnimateDirectionRotation());
        yield return null;
    }

    private void RefreshVisualData() {
        // The arrow sprite follows the current rule's direction, and the number shows the turns
        // left.
        if (_sheepStepDirection[_currentStepNumber]) {
            directionArrowGO.GetComponent<tk2dSprite>().SetSprite("sheep_arrow_cw");
        } else {
            directionArrowGO.GetComponent<tk2dSprite>().SetSprite("sheep_arrow_ccw");
        }

        turnsText.Text = _stepsLeft.ToString();
        turnsText.Commit();
    }

    private IEnumerator UpdateNextTurn() {
        // The direction is saved before advancing, so a change between rules can be detected.
        bool lastDirection = _sheepStepDirection[_currentStepNumber];
        _sheepStatus = _sheepStepDirection[_currentStepNumber] ? SheepConditions.MixClockWise : SheepConditions.MixCounterClockWise;
        PlayAnimation();
        RefreshVisualData();
        // Holds the mix state for 0.44 seconds before moving to the next rule.
        yield return new WaitForSeconds(0.44f);
        // Wraps from the last rule to the first. With rules {2,3}, index 1 goes back to 0 and 2
        // turns are loaded.
        if (_currentStepNumber == _sheepStepQuantity.Count - 1) {
            _currentStepNumber = 0;
        } else {
            _currentStepNumber++;
        }
        _stepsLeft = _sheepStepQuantity[_currentStepNumber];
        // The arrow pulses only when the new rule turns the other way.
        if (lastDirection != _sheepStepDirection[_currentStepNumber]) {
            StartCoroutine(AnimateDirectionSwitch());
        }
        RefreshVisualData();
        _sheepStatus = SheepConditions.Idle;
        PlayAnimation();
        yield return null;
    }

    private IEnumerator AnimateDirectionSwitch() {
        int timer = 30;
        int max = timer;
        while (timer > 0) {
            // Over 15 fixed steps the arrow grows by a factor of 1.03 each time, and over the next
            // 15 it shrinks back. The scale is then set to exactly 1 to remove rounding drift.
            if (timer > max / 2) {
                directionArrowGO.transform.localScale = directionArrowGO.transform.localScale * 1.03f;
            } else {
                directionArrowGO.transform.localScale = directionArrowGO.transform.localScale / 1.03f;
            }
            timer--;
            yield return new WaitForFixedUpdate();
        }
        directionArrowGO.transform.localScale = new Vector3(1, 1, 1);
        yield return null;
    }

    private IEnumerator AnimateDirectionRotation() {
        // 30 fixed steps of 12 degrees (360 / 30) make one full turn, negative for clockwise. The
        // spin stops early if the sheep leaves Idle; either way the arrow ends straight.
        int timer = 30;
        int max = timer;
        while (timer > 0 && _sheepStatus == SheepConditions.Idle) {
            if (_sheepStepDirection[_currentStepNumber]) {
                directionArrowGO.transform.Rotate(0, 0, -360 / max, Space.Self);
            } else {
                directionArrowGO.transform.Rotate(0, 0, 360 / max, Space.Self);
            }
            timer--;
            yield return new WaitForFixedUpdate();
        }
        directionArrowGO.transform.localRotation = Quaternion.identity;
        yield return null;
    }

    /// <summary>
    /// Idle and Stunned are set by turns and hits. The two Mix states are used only during
    /// UpdateNextTurn.
    /// </summary>
    private enum SheepConditions {
        Idle,
        Stunned,
        MixClockWise,
        MixCounterClockWise,
    }
}
