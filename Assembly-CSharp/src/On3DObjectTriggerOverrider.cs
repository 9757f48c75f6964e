/*
 * Reports the pointer entering or leaving this object to the MouseOperations on the object named
 * Controller. Over a SimplestPlot object it sets OverPlot with this object, over anything else it
 * sets idle, and leaving resets the state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class On3DObjectTriggerOverrider : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
    private MouseOperations MouseOperationsScript;
    private bool IArePlot;

    public void Start()
    {
        this.MouseOperationsScript = GameObject.Find("Controller").GetComponent<MouseOperations>();
        // Checked once in Start, so a SimplestPlot added later is not noticed.
        this.IArePlot = this.transform.GetComponent<SimplestPlot>() != null;
        
    }

    public void OnPointerEnter(PointerEventData eventData)
    {

        if (IArePlot)
        {
            this.MouseOperationsScript.SetState(MouseOperations.MouseState.OverPlot, true, this.gameObject);
        }

        else
        {
            this.MouseOperationsScript.SetState(MouseOperations.MouseState.idle, true, null);
        }

    }

    public void OnPointerExit(PointerEventData eventData)
    {

        this.MouseOperationsScript.ResetState();

    }
}
