/*
 * Checks that a property kept through GetProperty and SetProperty raises PropertyChanged only on a
 * real change.
 */
using System.Collections.Generic;
using WELRORA.NuGet.InfrastructureModels;
using Xunit;

namespace WELRORA.NuGet.Infrastructure.Tests
{
    public class BindableBaseTests
    {
        private class Settings : BindableBase
        {
            public double Pitch { get => GetProperty<double>(); set => SetProperty(value); }
        }

        [Fact]
        public void Stored_property_raises_change_only_when_the_value_changes()
        {
            var settings = new Settings();
            var changed = new List<string>();
            settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // 0 equals a double's default, so this set and the repeat of 10000 raise nothing; only
            // the change to 10000 is recorded.
            settings.Pitch = 0;
            settings.Pitch = 10000;
            settings.Pitch = 10000;

            Assert.Equal(10000, settings.Pitch);
            Assert.Equal(new[] { nameof(Settings.Pitch) }, changed);
        }
    }
}
