using Play;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class GameTests
    {
        [Fact]
        public void Placeholder()
        {
            Engine.Clear();
            Driver driver = new Driver(SceneBuilder.Build(new SceneOptions()));
            driver.Run(1f);
            Assert.NotNull(GameManager.Instance);
        }
    }
}
