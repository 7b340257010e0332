/*
 * Makes a card view selectable and draggable onto a set of target slots, and hands each outcome to
 * a DragableCardsController. SetData must run first: it stores the slots, the movement layer and
 * the controller, and hooks the child Dragable's drag delegates. The Dragable's object stays
 * inactive until Select, so only a selected card gets drag events. On release the card snaps,
 * through a coroutine, to the nearest slot within _snapDistance or back to its home parent. While
 * that tween runs, _inMotion blocks taps and drags.
 */
using System.Collections;
using QuestForBuds;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragableCardView : PlayerCardView, IPointerDownHandler, IPointerUpHandler
{
    [Header("References")]
    [SerializeField]
    private Dragable _dragEventsReceiver;
    [SerializeField]
    private Animator _animator;

    [Header("Card Movement Settings")]
    [SerializeField]
    private float _snapDistance = 1.0f;
    [SerializeField]
    private float _snapDuration = 0.5f;
    [SerializeField]
    private EaseType _snapEase = EaseType.BackIn;

    /// <summary>
    /// Slot positions searched on release. These are the same transforms the controller wraps in
    /// its Slot list.
    /// </summary>
    private Transform[] _targetSlotTransforms;
    /// <summary>
    /// Home parent captured in SetData. A card dropped out of range returns here, and Destroy
    /// removes it along with the card.
    /// </summary>
    private Transform _originalParent;
    private Coroutine _moveToTargetCoroutine;
    private Vector2 _moveTarget;
    private DragableCardsController _dragableCardController;
    private Transform _movementLayerTransform;
    private bool _selected;
    /// <summary>
    /// Set for the length of MoveToTarget. While it is true, pointer-up and all drag callbacks are
    /// ignored.
    /// </summary>
    private bool _inMotion;

    public void SetData(CardData cardData, UserCardRecord cardLevelData, Transform[] targetSlotTransforms, Transform movementLayerTransform, DragableCardsController parent)
    {
        _targetSlotTransforms = targetSlotTransforms;
        _dragableCardController = parent;
        // Captured before any reparenting, so it is the parent the card had when the controller
        // created it.
        _originalParent = transform.parent;
        _movementLayerTransform = movementLayerTransform;
        
        _dragEventsReceiver.Initialize();
        _dragEventsReceiver.OnDragBegin += OnBeginDrag;
        _dragEventsReceiver.OnDragMove += OnDrag;
        _dragEventsReceiver.OnDragEnd += OnEndDrag;
        // Drag events stay off until Select turns the receiver on.
        _dragEventsReceiver.gameObject.SetActive(false);

        SetData(cardData, cardLevelData);
    }

    public void Destroy()
    {
        StopMovement();

        _dragEventsReceiver.OnDragBegin -= OnBeginDrag;
        _dragEventsReceiver.OnDragMove -= OnDrag;
        _dragEventsReceiver.OnDragEnd -= OnEndDrag;

        Destroy(this.gameObject);
        // The home parent is destroyed as well, together with anything else parented under it.
        Destroy(_originalParent.gameObject);
    }

    public void OnPointerDown(PointerEventData data)
    {
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (_inMotion)
        {
            return;
        }

        // A tap on an unselected card selects it. A tap on a selected card deselects it, unless
        // the receiver still reports a drag, in which case OnEndDrag handles the release.
        if (!_selected)
        {
            _dragableCardController.HandleSelectCard(this);
        }
        else if (!_dragEventsReceiver.isDragging)
        {
            _dragableCardController.HandleDeselectCard();
        }
    }

    public void Select()
    {
        _selected = true;
        _animator.SetTrigger("Selected");
        _dragEventsReceiver.gameObject.SetActive(true);
    }

    public void Deselect()
    {
        _selected = false;
        _animator.SetTrigger("Deselected");
        _dragEventsReceiver.gameObject.SetActive(false);
    }

    public void OnBeginDrag(PointerEventData data)
    {
        if (!_selected || _inMotion)
        {
            return;
        }

        // Cancel any running tween and lift the card onto the movement layer, out of its slot or
        // list parent, while it follows the pointer.
        StopMovement();

        SetParent(_movementLayerTransform);
    }

    public void OnDrag(PointerEventData data)
    {
        if (!_selected || _inMotion)
        {
            return;
        }

        // Converts the screen point to world space with the main camera, and forces z to 0
        // whatever the camera's depth.
        Vector3 worldPosition = Camera.main.ScreenToWorldPoint(data.position);
        transform.position = new Vector3(worldPosition.x, worldPosition.y, 0.0f);
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (!_selected || _inMotion)
        {
            return;
        }

        Transform snapTransform = null;
        // These start at the home parent and float.MaxValue, so with no slots the distance test
        // below fails and the card goes home.
        Transform nearestTransform = _originalParent;

        Vector2 currentPosition = transform.position;
        float distance = 0.0f;
        float nearestTransformDistance = float.MaxValue;
        foreach (Transform slot in _targetSlotTransforms)
        {
            distance = Vector2.Distance(currentPosition, slot.position);
            // Strict less-than keeps the first of two equally near slots.
            if (distance < nearestTransformDistance)
            {
                nearestTransformDistance = distance;
                nearestTransform = slot;
            }
        }

        // If nearest slot is within the snap distance, set it as the card's target slot
        if (nearestTransformDistance <= _snapDistance)
        {
            snapTransform = nearestTransform;

            // Example with _snapDistance 1.0: slot distances of 0.8 and 2.5 snap to the first
            // slot. Distances of 1.2 and 2.5 send the card home and free any slot it held.
            _dragableCardController.HandleSwapCards(this, nearestTransform);
        }
        // Else set back to the original source transform
        else
        {
            snapTransform = _originalParent;

            _dragableCardController.HandleRemoveCard(this);
        }

        // Deselect in both cases, before the tween starts, which also switches the drag receiver
        // off.
        _dragableCardController.HandleDeselectCard();

        _moveToTargetCoroutine = StartCoroutine(MoveToTarget(snapTransform));
    }

    public void RemoveFromSlot()
    {
        StopMovement();

        // The controller calls this when another card takes this card's slot, and when a held card
        // is dropped out of snap range.
        _moveToTargetCoroutine = StartCoroutine(MoveToTarget(_originalParent));
    }

    private void StopMovement()
    {
        // _inMotion is cleared only when a tween handle exists. A tween stopped partway leaves the
        // card under the movement layer wherever it was.
        if (_moveToTargetCoroutine != null)
        {
            StopCoroutine(_moveToTargetCoroutine);
            _moveToTargetCoroutine = null;
            _inMotion = false;
        }
    }

    private void SetParent(Transform parent)
    {
        // SetParent keeps world position and world scale. Restoring the old localScale makes the
        // card take on the new parent's scaling instead.
        Vector3 scale = this.transform.localScale;
        this.transform.SetParent(parent);
        this.transform.localScale = scale;
    }

    private IEnumerator MoveToTarget(Transform targetTransform)
    {
        _inMotion = true;

        SetParent(_movementLayerTransform);

        yield return StartCoroutine(Auto.MovePositionTo(this.transform, targetTransform.position, _snapDuration, _snapEase));

        // After the tween the card adopts the target as parent at local zero, so it sits exactly
        // at the slot's or home parent's origin.
        SetParent(targetTransform);
        this.transform.localPosition = Vector2.zero;

        _inMotion = false;
    }

}
