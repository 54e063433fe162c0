/*
 * Marks a plain text message; it adds nothing and keeps the base default Action,
 * InviaTestoSemplice.
 */
namespace MessaggiTrayObridex
{
    /// <summary>
    /// Has no access modifier, so the class is internal to its assembly.
    /// </summary>
    class CMessaggioTestoSemplice : CMessaggioNamedPipesBase
    {
        
    }
}
