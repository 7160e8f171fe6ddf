// Stand-in for the FDT 2 framework (namespaces Fdt.Dtm.Functions, Fdt.Deployment, Fdt.Utilities): the types that the persistence library names.
namespace Fdt.Dtm.Functions
{
    /// <summary>
    /// The static functions of a DTM.
    /// </summary>
    public class StaticFunctionInfo
    {
    }
}

namespace Fdt.Deployment
{
    /// <summary>
    /// The manifest of a DTM's user interface.
    /// </summary>
    public class DtmUiManifest
    {
    }
}

namespace Fdt.Utilities
{
    /// <summary>
    /// A reference to a class that is loaded at run time.
    /// </summary>
    public class DynamicClassReference
    {
    }
}
