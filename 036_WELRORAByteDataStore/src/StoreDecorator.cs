/*
 * Base layer forwarding Store, Retrieve and MaxCapacity unchanged to the wrapped store; subclasses
 * override Store and Retrieve to transform data inbound and undo it outbound.
 */
using System.Diagnostics;

namespace WELRORA.ByteDataStore {

	public class StoreDecorator : IStoreExtended {
		public StoreDecorator(IStoreExtended decoratedStore) {
			this.decoratedStore = decoratedStore;
		}
		
		public int MaxCapacity {
			get { return decoratedStore.MaxCapacity; }
		}
		
		public virtual void Store(byte[] data, int offset) {
			decoratedStore.Store(data, offset);
		}

		public virtual byte[] Retrieve(int offset) {
			return decoratedStore.Retrieve(offset);
		}
		
		protected IStoreExtended decoratedStore;
		protected static TraceSwitch tsStorage = new TraceSwitch("logStorage", "");
	}
}
