/*
 * Routes ModalWindow's static open and close callbacks to UnityEvents set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using Zalvoria.UI;

public class ModalWindowEvents : MonoBehaviour
{
    [SerializeField] private UnityEvent onOpen;
    [SerializeField] private UnityEvent onClose;

    public void SendModalEvents()
    {
        // Plain assignment replaces whatever callbacks were registered before.
        ModalWindow.onOpen = InvokeOpen;
        ModalWindow.onClose = InvokeClose; 
    }

    private void InvokeOpen()
    {
        onOpen.Invoke();
    }

    private void InvokeClose()
    {
        onClose.Invoke();
    }
}
