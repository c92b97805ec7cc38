/*
 * Shows short on-screen notifications through the single instance registered in Awake. The static
 * Show call colours the border by severity, plays a matching sound, sets the text and fires the
 * animator trigger that plays the toast.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ToastNotification : MonoBehaviour
{
    [Header("MAIN")]
    [SerializeField] private TextMeshProUGUI textDisplay;

    [Header("STYLE")]
    [SerializeField] private Image border;

    [Space]
    [SerializeField] private Color normalColor;
    [SerializeField] private Color warningColor;
    [SerializeField] private Color errorColor;

    private Animator animator;

    public static ToastNotification current;

    void Awake()
    {
        current = this;
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// This needs an active instance, since every step goes through current. A type not listed
    /// keeps the previous border colour and plays no sound, but the text is still shown.
    /// </summary>
    public static void Show(string content, NotificationType type = NotificationType.Message)
    {
        switch (type)
        {
            case NotificationType.Message:
                current.border.color = current.normalColor;
                AudioManager.PlaySound("Toast Message");
                break;
            case NotificationType.Warning:
                current.border.color = current.warningColor;
                AudioManager.PlaySound("Toast Warning");
                break;
            case NotificationType.Error:
                current.border.color = current.errorColor;
                AudioManager.PlaySound("Toast Error");
                break;
        }

        current.textDisplay.text = content;
        current.animator.SetTrigger("Shoot");
    }

    public enum NotificationType { Message, Warning, Error }
}
