namespace SolmeNex.Controls
{
    /// <summary>The LookUpTextBox under the name other parts use.</summary>
    public class AutoCompleteTextBox : LookUpTextBox
    {
    }
}
