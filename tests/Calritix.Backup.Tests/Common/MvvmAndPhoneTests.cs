using Calritix.Platform.Common.Mvvm;
using Calritix.Platform.Common.Phone;

namespace Calritix.Backup.Tests.Common;

public sealed class MvvmAndPhoneTests
{
    private sealed class Sample : ViewModelBase
    {
        private string name = string.Empty;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }
    }

    [Fact]
    public void SetProperty_raises_only_when_the_value_changes()
    {
        var sample = new Sample();
        var raised = new List<string?>();
        sample.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        sample.Name = "Ayşe";
        sample.Name = "Ayşe";

        Assert.Equal(["Name"], raised);
    }

    [Fact]
    public async Task AsyncRelayCommand_blocks_a_second_run_and_swallows_its_own_cancellation()
    {
        var gate = new TaskCompletionSource();
        var runs = 0;
        var command = new AsyncRelayCommand(async token =>
        {
            runs++;
            await gate.Task.WaitAsync(token);
        });

        command.Execute(null);
        Assert.False(command.CanExecute(null));
        command.Execute(null);
        command.Cancel();
        for (var i = 0; i < 100 && !command.CanExecute(null); i++)
        {
            await Task.Delay(10);
        }

        Assert.Equal(1, runs);
        Assert.True(command.CanExecute(null));
    }

    [Theory]
    [InlineData("0532 123 45 67", true)]
    [InlineData("+90 532 123 45 67", true)]
    [InlineData("+44 20 7946 0958", true)]
    [InlineData("0532 123 45", false)]
    [InlineData("+90 000 000 00 00", false)]
    [InlineData("telefon", false)]
    public void PhoneNumberDeepValidator_checks_the_numbering_plan(string value, bool expected)
    {
        Assert.Equal(expected, PhoneNumberDeepValidator.IsValid(value));
    }
}
