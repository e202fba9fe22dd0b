/*
 * A COM-embedded enum with two values, 0 and 1, matched to the type library by its TypeIdentifier
 * scope and name.
 */
namespace InsERT
{
    [System.Runtime.InteropServices.TypeIdentifier("F1E91071-83CC-4766-90BA-E038B005ACE5", "InsERT.AutentykacjaEnum")]
    public enum AutentykacjaEnum : int
    {
        
        gtaAutentykacjaMieszana = 0,
        
        gtaAutentykacjaWindows = 1,
    }
}
