namespace SalesPortal.Core.Interfaces;

/// <summary>Turns a Flow delivery of a trip form into the start of the proof-of-drop.</summary>
public interface IFlowInboundReceiver
{
    /// <summary>
    /// rawBody is kept as bytes so the signature header can be checked against the exact payload.
    /// </summary>
    Task<ForwardOutcome> ProcessForwardAsync(string clientIdHeader, string deliveryId, string signatureHeader, byte[] rawBody, CancellationToken ct = default);
}
