/*
 * Records which cloud recovery offers are available: history, settings, or both.
 */
namespace Calritix.Backup.Application.Recovery
{
    public sealed record CloudRecoveryOffer(
        bool HasHistoryOffer,
        bool HasSettingsOffer)
    {
        /// <summary>
        /// A shared instance with both flags false, so its HasAnyOffer is false.
        /// </summary>
        public static readonly CloudRecoveryOffer None = new(false, false);

        public bool HasAnyOffer => HasHistoryOffer || HasSettingsOffer;
    }
}
