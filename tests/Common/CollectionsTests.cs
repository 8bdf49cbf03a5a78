/*
 * Exercises three collection utilities: a natural-order string comparer, the differ that turns one
 * list into another, and a collection kept sorted by name. The differ test replays each difference
 * onto a live observable list with a running index, matching items by id through the private ById
 * comparer. The result therefore shows both the new order and the in-place edits. The rename test
 * uses a small INamed whose setter raises NameChanged, which is how the collection learns of a
 * rename.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Collections;
using Lantevex.QuataTor.Common.Utilities.Collections.Observable;
using Lantevex.QuataTor.Common.Utilities.Collections.Ordered.ByName;
using Xunit;

namespace Lantevex.QuataTor.Tests.Common
{
    public class CollectionsTests
    {
        [Fact]
        public void NaturalOrderComparesNumbersByValueAndIgnoresCase()
        {
            var names = new[] { "shape 10", "Shape 2", "Shape", "shape 02b", "Box" };

            // Numbers compare by value, so "Shape 2" comes before "shape 10" and "shape 02b" falls
            // between them, while the bare "Shape" precedes every numbered name.
            Assert.Equal(new[] { "Box", "Shape", "Shape 2", "shape 02b", "shape 10" }, names.OrderBy(n => n, new NaturalSortComparer()));
        }

        private sealed class ById : EqualityComparer<ShapeLibraryItem>
        {
            public override bool Equals(ShapeLibraryItem x, ShapeLibraryItem y) => x.Id == y.Id;

            public override int GetHashCode(ShapeLibraryItem obj) => obj.Id.GetHashCode();
        }

        private static ShapeLibraryItem Item(string id, string name) => new ShapeLibraryItem { Id = id, Name = name };

        // Applied the way AccountManager.UpdateShapeLibraries applies it to its list.
        [Fact]
        public void DifferenceTurnsTheListIntoTheRevision()
        {
            IObservableList<ShapeLibraryItem> list = new SynchronizedObservableList<ShapeLibraryItem> { Item("a", "A"), Item("b", "B"), Item("c", "C") };
            var revision = new List<ShapeLibraryItem> { Item("d", "D"), Item("a", "A2"), Item("c", "C"), Item("e", "E") };

            // The index is the position in the list where the next difference applies. Changed and
            // Inserted advance it, but Deleted does not, because the removal shifts the next item
            // into that slot.
            int index = 0;
            foreach (var difference in CollectionDiffer.FindDifference(list, revision, new ById()))
            {
                switch (difference.ModificationType)
                {
                    case ModificationType.Changed:
                        difference.BaselineItem.Name = difference.RevisionItem.Name;
                        ++index;
                        break;
                    case ModificationType.Deleted:
                        list.RemoveAt(index);
                        break;
                    case ModificationType.Inserted:
                        list.Insert(index++, difference.RevisionItem);
                        break;
                }
            }

            Assert.Equal(new[] { "D", "A2", "C", "E" }, list.Select(i => i.Name));
        }

        private sealed class Named : INamed
        {
            private string name;

            public Named(string name) { this.name = name; }

            public event EventHandler NameChanged;

            public string Name
            {
                get { return name; }
                set { name = value; NameChanged?.Invoke(this, EventArgs.Empty); }
            }
        }

        [Fact]
        public void OrderedByNameCollectionKeepsNameOrderAcrossRenames()
        {
            var collection = new OrderedByNameCollection<Named>(new object());
            var b = new Named("B");
            collection.Add(b);
            collection.Add(new Named("A"));
            collection.Add(new Named("C"));
            int orderChanges = 0;
            // Subscribed after the three adds, so the count covers only the rename.
            collection.OrderChanged += (s, e) => orderChanges++;

            b.Name = "D";

            Assert.Equal(new[] { "A", "C", "D" }, collection.Select(n => n.Name));
            Assert.Equal(1, orderChanges);
        }
    }
}
