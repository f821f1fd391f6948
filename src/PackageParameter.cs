/*
 * Lists seven package parameter names as a plain enum numbered from zero.
 */
namespace SetupBootstrapper
{
    namespace Includes
    {
        public enum PackageParameter { disabled, fullui, upgrade, update, replace, hidden,mandatory };
    }
}
