/*
 * Feeds PlsViewModel the collection-changed events a device raises and checks that each
 * measurement lands in the list of its own door, in order, with nothing undone when a later item
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Audit.Data.ViewModels;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;
using Xunit;

namespace Audit.Tests
{
    public class PlsViewModelTests
    {
        /// <summary>
        /// The location's door comes from Utility.ParseDoorLocation on the same name, so the name
        /// alone picks which door list the measurement joins.
        /// </summary>
        private static Measurement At(string locationName)
        {
            return new Measurement { Location = new Location(locationName, new Vehicle("Car", "VIN1", ""), Utility.ParseDoorLocation(locationName)) };
        }

        private static NotifyCollectionChangedEventArgs Added(params Measurement[] measurements)
        {
            return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<Measurement>(measurements), 0);
        }

        [Fact]
        public void EachAddedMeasurementGoesToItsDoorList()
        {
            var pls = new PlsViewModel();
            var leftFront = At("Left Front Window");
            var rightRear = At("Right Rear Door");
            var leftRear = At("Left Rear Door");

            pls.MeasurementAddedFromDevice(this, Added(leftFront, rightRear, leftRear));

            Assert.Equal(new[] { leftFront }, pls.LeftFrontMeasurements);
            Assert.Equal(new[] { rightRear }, pls.RightRearMeasurements);
            Assert.Equal(new[] { leftRear }, pls.LeftRearMeasurements);
            Assert.Empty(pls.RightFrontMeasurements);
        }

        [Fact]
        public void AMeasurementOffTheSideDoorsThrowsAfterTheOnesBeforeIt()
        {
            var pls = new PlsViewModel();
            var rightFront = At("Right Front Door");

            // Trunk is off the side doors, so the throw comes on the second item, after the right
            // front measurement was already stored; a batch is handled item by item.
            Assert.Throws<ArgumentOutOfRangeException>(() => pls.MeasurementAddedFromDevice(this, Added(rightFront, At("Trunk"))));
            Assert.Equal(new[] { rightFront }, pls.RightFrontMeasurements);
        }
    }
}
