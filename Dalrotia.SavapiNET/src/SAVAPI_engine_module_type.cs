/*
 * Tells the engine module callback whether a module is AVE or VDF.
 */
namespace Dalrotia.SavapiNET
{
    internal enum SAVAPI_engine_module_type
    {
        SAVAPI_ENGINE_MODULE_AVE = 0,
        SAVAPI_ENGINE_MODULE_VDF = 1
    }
}
