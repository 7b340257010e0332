/*
 * While enabled, pins the controlled object to this object's position every frame; disabling puts
 * it back where it was at enable time.
 */
using UnityEngine;

public class ObjectPositionController : MonoBehaviour
{
    [SerializeField]
    private GameObject _controlledObject = null;

    private Vector3 _originalPosition;

    void Update()
    {
        _controlledObject.transform.position = this.transform.position;
    }

    private void OnEnable()
    {
       
        _originalPosition = _controlledObject.transform.position;
    }
    
    private void OnDisable()
    {

        _controlledObject.transform.position = _originalPosition;
    }
}
