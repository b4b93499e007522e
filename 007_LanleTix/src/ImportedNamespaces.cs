// Namespaces that 007's files import but take no member from. A namespace without types is not
// seen from another assembly, so they are declared here, in the assembly that imports them.
namespace BrateVex.Pub.Common.Config { }
namespace BrateVex.Pub.Common.Utils { }
namespace BrateVex.Pub.Common.EventLogID { }
namespace BrateVex.Pub.Common.Interfaces { }
namespace BrateVex.Svcs.WAWF { }
