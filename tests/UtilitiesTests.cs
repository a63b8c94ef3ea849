using System;
using System.Collections.Generic;
using System.ComponentModel;
using DorreRel.Utilities;
using Xunit;

namespace DorreRel.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void CommandRefusesExecuteWhenItCannotExecute()
        {
            var ran = false;
            var command = new DelegateCommand(() => ran = true, () => false);

            Assert.Throws<InvalidOperationException>(() => command.Execute(null));
            Assert.False(ran);
        }

        private class Counter : PropertyHandler
        {
            public int Count { get; set; }
        }

        [Fact]
        public void PropertyHandlerRaisesMemberName()
        {
            var counter = new Counter();
            var raised = new List<string>();
            counter.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);

            counter.OnPropertyChanged(() => counter.Count);
            counter.OnPropertyChanged<object>(() => counter.Count);

            Assert.Equal(new[] { "Count", "Count" }, raised);
            Assert.Throws<ArgumentException>(() => counter.OnPropertyChanged(() => counter.Count + 1));
        }
    }
}
