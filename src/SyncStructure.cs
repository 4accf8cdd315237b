/*
 * Carries only the name of a synchronisation type as text.
 */
namespace Melmetec.Quaretix.InShop.GlobalIntegration.Common.Dtos
{
    public class SyncStructure
    {
        public string SyncType { get; set; }
    }
}
