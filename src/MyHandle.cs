/*
 * A draggable UI handle that snaps to a polar grid. The radius rounds down to a multiple of 12, at
 * most 48, and the angle rounds down to 15° steps. Unless ii is set, the snapped position also
 * sets the shared air vector, with length radius/24, from 0 to 2.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class MyHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{

    [SerializeField]
    private bool ii;

    public void OnBeginDrag(PointerEventData eventData)
    {

    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = Input.mousePosition;
        var _pos = transform.localPosition;
        // Example: a distance of 30 gives 24, and any distance from 48 up gives 48.
        var _radius = Mathf.Min(48, _pos.magnitude - Mathf.Repeat(_pos.magnitude, 12f));
        var _angle = Mathf.Atan2(_pos.y, _pos.x);
        // Adding 4π keeps the angle positive before rounding down. Example: -0.1 rad becomes about
        // 12.47, snaps to 12.30, and so points at -15°.
        _angle += (Mathf.PI * 4f);
        _angle -= Mathf.Repeat(_angle, Mathf.PI / 12f);


        transform.localPosition = new Vector3(Mathf.Cos(_angle), Mathf.Sin(_angle), 0) * _radius;

        if (!ii)
        {
            ALSALIA.ALSALIAStatics.air = transform.localPosition.normalized * _radius / 24f;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {

    }
}
