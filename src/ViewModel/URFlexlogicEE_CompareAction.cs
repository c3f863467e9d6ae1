/*
 * Declares two comparison modes: by lines or by VOs.
 */
namespace SoldaNia.ViewModel
{
    enum URFlexlogicEE_CompareAction
    {
        CompareByLines,
        CompareVOs
    }
}
