using System;
using UnityEngine;

namespace Zalvoria.UI
{
    /// <summary>
    /// A window whose opening and closing call onOpen and onClose.
    /// </summary>
    public class ModalWindow : MonoBehaviour
    {
        public static Action onOpen;
        public static Action onClose;

        [SerializeField] private GameObject window;

        public void Open()
        {
            window.SetActive(true);
            onOpen?.Invoke();
        }

        public void Close()
        {
            window.SetActive(false);
            onClose?.Invoke();
        }
    }
}
