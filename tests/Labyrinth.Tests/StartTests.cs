using Xunit;

namespace Labyrinth.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsAndRunsFrames()
        {
            using (GameRunner run = new GameRunner())
            {
                run.Frames(10);
                Assert.Equal(0, run.Data.mode);
            }
        }
    }
}
