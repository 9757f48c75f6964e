/*
 * Receives pointer down, up, enter and exit events from the Unity event system and forwards each
 * to the matching method of either FolderElementButton or SurfaceElementButton on the same
 * GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventTriggerOverrider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
                                                    IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// True routes events to FolderElementButton, false to SurfaceElementButton; both the flag and
    /// the component are looked up on every event, so the chosen component must be on this object
    /// whenever an event arrives.
    /// </summary>
    public bool FolderElementNotSurfaceElement = false;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (FolderElementNotSurfaceElement)
        {
            GetComponent<FolderElementButton>().PointerDown();
        }
        else
        {
            GetComponent<SurfaceElementButton>().PointerDown();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (FolderElementNotSurfaceElement)
        {
            GetComponent<FolderElementButton>().PointerUp();
        }
        else
        {
            GetComponent<SurfaceElementButton>().PointerUp();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (FolderElementNotSurfaceElement)
        {
            GetComponent<FolderElementButton>().PointerEnter();
        }
        else
        {
            GetComponent<SurfaceElementButton>().PointerEnter();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (FolderElementNotSurfaceElement)
        {
            GetComponent<FolderElementButton>().PointerExit();
        }
        else
        {
            GetComponent<SurfaceElementButton>().PointerExit();
        }
    }
}
