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
        var _a = transform.localPosition;
        // Radius snaps down to multiples of 12, up to 48; angle snaps down to 15-degree steps.
        var _kore = Mathf.Min(48, _a.magnitude - Mathf.Repeat(_a.magnitude, 12f));
        var _kara = Mathf.Atan2(_a.y, _a.x);
        // Adding 4π keeps the angle positive before snapping.
        _kara += (Mathf.PI * 4f);
        _kara -= Mathf.Repeat(_kara, Mathf.PI / 12f);


        transform.localPosition = new Vector3(Mathf.Cos(_kara), Mathf.Sin(_kara), 0) * _kore;

        if (!ii)
        {
            // Wind strength is radius/24, 0 to 2.
            ALSALIA.ALSALIAStatics.air = transform.localPosition.normalized * _kore / 24f;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {

    }
}
