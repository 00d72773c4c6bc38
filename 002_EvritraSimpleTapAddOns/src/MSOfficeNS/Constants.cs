/*
 * Registry hives to search and the ways the office suite can be installed.
 */
namespace Evritra.SimpleTapAddOns.MSOfficeNS
{
    enum RootKeys
    {
        HLM,
        HCU
    }
    enum InstallTypes
    {
        CLICK_TO_RUN,
        STANDARD,
        NONE
    }
}
