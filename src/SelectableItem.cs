/*
 * Makes a movable board item selectable by mouse, with an optional root overlay and a bobbing jump
 * effect. A press goes to the field controller's OnItemSelect, either in bonus selection mode or
 * as a normal selection that also sets the indicator. Dragging across items with the left button
 * held reports each one through OnSelectableItemMouseEnter. After StartJumpAnim, Update moves the
 * graphics between rest and a peak MAX_JUMP above it. The root type and level decide whether the
 * root sprite or the main sprite is shown.
 */
using UnityEngine;

public class SelectableItem : MovingItem {
    public GameObject SelectionIndicator;
    private bool _isJumpAnimationPlayed = false;

    private const float MAX_JUMP = 10f;

    /// <summary>
    /// True while the graphics are dropping back to rest. It flips at each end of the jump.
    /// </summary>
    private bool _isMoveDown;
    private Vector3 _maxJumpPos;
    private Vector3 _defaultJumpPosition;

    public tk2dSprite RootGraphics;
    public tk2dSprite GrassGraphics;

    private int _rootType;
    private int _rootLevel;

    private void OnMouseDown() {
        if (MyFieldController.GetSelectionModeState()) {
            if (IsCanSelectByBonus()) {
                MyFieldController.OnItemSelect(this);
            }
        } else if (IsCanSelect()) {
            var isSelected = MyFieldController.OnItemSelect(this);
            // In bonus mode the indicator is left alone. Only a normal selection shows or hides
            // it, using the controller's answer.
            EnableSelectionIndicator(isSelected);
        }
    }

    private void OnMouseUp() {
    }

    private void OnMouseEnter() {
        // Entering an item counts only while the left button is held down.
        if (Input.GetMouseButton(0)) {
            if (IsCanSelect()) {
                MyFieldController.OnSelectableItemMouseEnter(this);
            }
        }
    }

    public void EnableSelectionIndicator(bool isEnable) {
        SelectionIndicator.SetActive(isEnable);
    }

    public virtual bool IsCanSelect() {
        return !MyFieldController.GetInputLockedState();
    }

    protected virtual bool IsCanSelectByBonus() {
        return !MyFieldController.GetInputLockedState();
    }

    public virtual void StartJumpAnim() {
        _isJumpAnimationPlayed = true;
        _isMoveDown = false;
        // Rest is always the local origin, so the jump runs between y 0 and y 10 whatever offset
        // the graphics had before.
        _defaultJumpPosition = new Vector3(0f, 0f, 0f);
        _maxJumpPos = _defaultJumpPosition + new Vector3(0f, MAX_JUMP, 0f);
    }

    public virtual void StopJumpAnim() {
        if (_isJumpAnimationPlayed) {
            MainGraphicsTransform.localPosition = _defaultJumpPosition;
        }
        _isJumpAnimationPlayed = false;
    }

    public bool IsJumpAnimPlaying() {
        return _isJumpAnimationPlayed;
    }

    private void JumpAnimUpdate() {
        if (_isJumpAnimationPlayed) {
            if (_isMoveDown) {
                // The drop moves at 750/20 = 37.5 units per second and the rise at 75. Each leg
                // ends once the graphics are within 1 unit of its target.
                if ((MainGraphicsTransform.localPosition - _defaultJumpPosition).magnitude > 1f) {
                    MainGraphicsTransform.localPosition = Vector3.MoveTowards(MainGraphicsTransform.localPosition, _defaultJumpPosition, Time.deltaTime * 750f / 20f);
                } else {
                    _isMoveDown = false;
                }
            } else {
                if ((MainGraphicsTransform.localPosition - _maxJumpPos).magnitude > 1f) {
                    MainGraphicsTransform.localPosition = Vector3.MoveTowards(MainGraphicsTransform.localPosition, _maxJumpPos, Time.deltaTime * 750f / MAX_JUMP);
                } else {
                    _isMoveDown = true;
                }
            }
        }
    }

    public void SetRootType(int rootType) {
        _rootType = rootType;
        // Every new root starts at level 3, and DecreaseRootLevel counts it down to 0.
        _rootLevel = 3;
        RefreshRootGraphics();
        // Setting type 0 clears the root and emits the root explosion particles at this cell.
        if (_rootType == 0) {
            MyFieldController.ParticlesController.EmmitRootsExplode(Coords);
        }
    }

    protected void DecreaseRootLevel() {
        _rootLevel--;
        // The level is held at 0. A further hit on a fully damaged root plays no sound or
        // particles, but still refreshes the graphics and reports OnRootDamaged.
        if (_rootLevel < 0) {
            _rootLevel = 0;
        } else {
            SoundManager.PlaySound(SoundType.Crate);
            MyFieldController.ParticlesController.EmmitRootsExplode(Coords);
        }
        RefreshRootGraphics();
        MyFieldController.OnRootDamaged(Coords);
    }

    protected void RefreshRootGraphics() {
        if (_rootType > 0) {
            RootGraphics.gameObject.SetActive(true);
            var rootSpriteName = string.Format("root_{0}_{1}", _rootType, _rootLevel);
            RootGraphics.SetSprite(rootSpriteName);
            MainSprite.gameObject.SetActive(false);
            // Grass is switched on only for root type 1. Other root types leave it as it was.
            if (_rootType == 1) {
                GrassGraphics.gameObject.SetActive(true);
            }
        } else {
            RootGraphics.gameObject.SetActive(false);
            GrassGraphics.gameObject.SetActive(false);
            MainSprite.gameObject.SetActive(true);

            // Once the root is gone, the main sprite shows again, and a tile whose super type is
            // not Simple also gets its super indicator back.
            if (this is Tile) {
                var t = this as Tile;
                if (t.GetSuperType() != FigureType.Simple) {
                    t.SpriteSuperIndicatior.gameObject.SetActive(true);
                }
            }
        }
    }

    public bool IsOnRoot() {
        return _rootType > 0;
    }

    public bool IsRootFullDamaged() {
        if (_rootType == 0) {
            return false;
        } else {
            return _rootLevel == 0;
        }
    }

    public int GetRootType() {
        return _rootType;
    }

    protected override void Update() {
        base.Update();
        JumpAnimUpdate();
    }
}
