using System;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions
{
    /// <summary>
    /// A failure from Scaleway's API, with what was being done and what went wrong.
    /// </summary>
    public sealed class ScalewayApiException : Exception
    {
        /// <param name="kind">What went wrong, and how the provisioner is told of it.</param>
        /// <param name="problem">What went wrong.</param>
        public ScalewayApiException(
            ScalewayApiFailureKind kind,
            string problem
        ) : base($"Scaleway: {problem}.")
        {
            // Only Kind is stored; the message is fixed by the base call. A problem text that
            // already ends in a period will show two.
            Kind = kind;
        }

        /// <param name="kind">What went wrong, and how the provisioner is told of it.</param>
        /// <param name="operation">What was being done.</param>
        /// <param name="problem">What went wrong.</param>
        public ScalewayApiException(
            ScalewayApiFailureKind kind,
            string operation,
            string problem
        ) : base($"Scaleway {operation}: {problem}.")
        {
            // With an operation of "reboot" and a problem of "not found", the message reads
            // "Scaleway reboot: not found.".
            Kind = kind;
        }

        /// <param name="kind">What went wrong, and how the provisioner is told of it.</param>
        /// <param name="operation">What was being done.</param>
        /// <param name="httpStatus">The HTTP status code the failure arrived with.</param>
        /// <param name="problem">What went wrong.</param>
        public ScalewayApiException(
            ScalewayApiFailureKind kind,
            string operation,
            System.Net.HttpStatusCode httpStatus,
            string problem
        ) : base($"Scaleway {operation} failed with HTTP {(int)httpStatus}: {problem}.")
        {
            // The cast prints the number, as in "HTTP 404", rather than the enum name "NotFound".
            Kind = kind;
        }

        /// <summary>
        /// What went wrong, reduced to the cases the provisioner answers differently.
        /// </summary>
        public ScalewayApiFailureKind Kind { get; }
    }
}
