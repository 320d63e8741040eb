using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Audit.Data.ViewModels;
using CalvoMex.EZAnything.Data.Models;
using Xunit;

namespace Audit.Tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// A set whose queries read only the saved rows, while Local also holds the entities added
        /// since the last save, as a context's set does.
        /// </summary>
        private class FakeSet<T> : DbSet<T>, IQueryable<T> where T : class
        {
            private readonly List<T> saved;
            private readonly ObservableCollection<T> local;

            public FakeSet(params T[] savedRows)
            {
                saved = savedRows.ToList();
                local = new ObservableCollection<T>(saved);
            }

            public override ObservableCollection<T> Local
            {
                get { return local; }
            }

            public override T Add(T entity)
            {
                local.Add(entity);
                return entity;
            }

            Type IQueryable.ElementType
            {
                get { return saved.AsQueryable().ElementType; }
            }

            Expression IQueryable.Expression
            {
                get { return saved.AsQueryable().Expression; }
            }

            IQueryProvider IQueryable.Provider
            {
                get { return saved.AsQueryable().Provider; }
            }

            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                return saved.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return saved.GetEnumerator();
            }
        }

        [Fact]
        public async Task UnnamedVehiclesCreatedBeforeASaveGetNamesOfTheirOwn()
        {
            var vehicles = new FakeSet<Vehicle>(new Vehicle("NewVehicle001", "", ""));
            var viewModel = new LocationViewModel(new FakeSet<Location>(), vehicles);

            // Activating the door needs the WPF dispatcher, which a test run does not have; the
            // vehicle is named and added before that step.
            await Record.ExceptionAsync(() => viewModel.CreateVehicle("NewVehicle", newVehicleBtn: true));
            await Record.ExceptionAsync(() => viewModel.CreateVehicle("NewVehicle", newVehicleBtn: true));

            Assert.Equal(new[] { "NewVehicle001", "NewVehicle002", "NewVehicle003" }, vehicles.Local.Select(v => v.Name));
        }
    }
}
