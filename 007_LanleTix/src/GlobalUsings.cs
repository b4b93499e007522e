// EnumPublic and EnumSdkServices are namespaces of enums in BrateVex.Pub; some files import them
// (using BrateVex.Pub.Common.EnumPublic;), others write EnumPublic.X with only BrateVex.Pub.Common
// imported. These aliases make the second form name the same enums.
global using EnumPublic = BrateVex.Pub.Common.EnumPublic;
global using EnumSdkServices = BrateVex.Pub.Common.EnumSdkServices;
