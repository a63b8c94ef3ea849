/*
 * Checks two helpers: a command that refuses to run when its predicate is false, and a
 * property-change raiser that takes its name from a member expression.
 */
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
        public void CommandRunsOnlyWhenItCanExecute()
        {
            var runs = 0;
            new DelegateCommand(() => runs++).Execute(null);
            var refused = new DelegateCommand(() => runs++, () => false);

            // The refused command throws instead of running, so only the first command's run is
            // counted.
            Assert.Throws<InvalidOperationException>(() => refused.Execute(null));
            Assert.Equal(1, runs);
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

            // The typed and the object overloads both yield the member name "Count".
            counter.OnPropertyChanged(() => counter.Count);
            counter.OnPropertyChanged<object>(() => counter.Count);

            Assert.Equal(new[] { "Count", "Count" }, raised);
            // An expression that is not a plain member access, such as Count + 1, is rejected.
            Assert.Throws<ArgumentException>(() => counter.OnPropertyChanged(() => counter.Count + 1));
        }
    }
}
