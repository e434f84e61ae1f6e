/*
 * Declares callback signatures for business processor and delta events; all but the error handler
 * type the sender as BusinessProcessor.
 */
namespace BranoMex.DataAbstract.Server
{
    public delegate void BusinessProcessorEventHandler(BusinessProcessor sender, BusinessProcessorEventArgs e);

    public delegate void DeltaChangeErrorEventHandler(object sender, DeltaChangeErrorEventArgs e);

    public delegate void DeltaChangeEventHandler(BusinessProcessor sender, DeltaChangeEventArgs e);

    public delegate void DeltaEventHandler(BusinessProcessor sender, DeltaEventArgs e);
}
