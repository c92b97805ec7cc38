namespace TMPro
{
    /// <summary>
    /// The project's input field.
    /// </summary>
    public class Zalvoria_InputField : TMP_InputField
    {
    }
}
