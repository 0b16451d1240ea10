using IAPC.Metro.Core;
using Xunit;

namespace Game.Tests
{
    // The README's example of the store facade: with no Windows Store here, it answers as a store
    // with nothing loaded, and neither callback runs.
    public class StoreFacadeTests : EngineTest
    {
        [Fact]
        public void FacadeAnswersAsAStoreWithNothingLoaded()
        {
            bool called = false;
            IAPCrossMetro store = IAPCrossMetro.Instance;
            store.LoadListingInformation(load => called = true);
            store.Purchase("com.myapp.product2", purchase => called = true);

            Assert.False(store.IsLoaded);
            Assert.Empty(store.Products);
            Assert.False(store.IsProductLicenceActive("com.myapp.product2"));
            Assert.Null(store.GetProductByProductId("com.myapp.product2"));
            Assert.False(called);
        }
    }
}
