/*
 * Declares a sender that starts pairing as initiator or responder, reports whether it is pairable,
 * tries pause, resume or password changes with bool results, and raises StateChanged.
 */
using System;
using System.Threading;

namespace Migration
{
    public interface IMessageSender
    {
        void StartPairInitiator(string password, string pairingId, CancellationToken cancellationToken, IConnectionSettings settings, IRouteResolver resolver);
        /// <summary>
        /// Callers may omit scheduledAt, which then defaults to null.
        /// </summary>
        void StartPairResponder(string password, string sessionId, IConnectionSettings settings, CancellationToken cancellationToken, IChannel channel, long sequence, DateTime? scheduledAt = default(DateTime?));
        bool IsPairable();
        bool TryPause();
        bool TryResume();
        bool TrySetPassword(string password);
        event PairingRequestHandler StateChanged;
    }
}
