using Xunit;
public class Probe { [Fact] public void Runs() { Assert.True(true); } }
