/*
 * Declares two enumerations; member values count up from zero in declaration order.
 */
namespace SOLBELIA
{
    public enum TypeSolbeLia
    {
        SolbeLia,
        SolbeLia_IS,
    }
    public enum TypeMethodLF
    {
        PDU_Find,
        AEP_Find,
        AEP_Research,
        LF_Pemin,
        AVAK
    }
}
