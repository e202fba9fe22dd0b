namespace eltaVio.Buisness
{
    internal partial class ClM_Document
    {
    }
}
