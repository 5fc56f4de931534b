/*
 * Widget that exposes its bound provider as Data, cast to TData after the base widget updates
 * Provider.
 */
namespace TaldaRio.UI.Friends {
  public class NotificationElement<TData> : UIWidget  where TData:UITypes.IDataProvider {
    public TData Data { get; private set; }

    protected override void UpdateProvider(UITypes.IDataProvider provider) {
      base.UpdateProvider(provider);

      Data = (TData)Provider;
    }
  }
}
