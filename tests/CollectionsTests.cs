/*
 * Checks three collection types by what they hold and the order they yield it. DictionarySet and
 * SortedDictionarySet must keep members unique under the comparer they are given.
 * ReadOnlyDictionary must mirror the dictionary it wraps and refuse every change. Contents are
 * compared as enumerated sequences, so each expected array also fixes the order its type must
 * produce.
 */
using System;
using System.Collections.Generic;
using AppScan.Collections;
using AppScan.Utilities.Collections;
using Utilities.Collections;
using Xunit;

namespace Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void DictionarySetKeepsMembersUniqueUnderItsComparer()
        {
            DictionarySet<string> set = new DictionarySet<string>(StringComparer.OrdinalIgnoreCase);
            set.Add("A");
            set.Add("a");
            set.Add("b");
            Assert.Equal(2, set.Count);
            Assert.True(set.Contains("B"));
            // Under OrdinalIgnoreCase "a" duplicates "A", so the first spelling stays; the test
            // expects members in the order they were added.
            Assert.Equal(new[] { "A", "b" }, set);
            string[] copy = new string[3];
            // Copying starts at index 1, so slot 0 keeps its default null and the two members fill
            // slots 1 and 2.
            set.CopyTo(copy, 1);
            Assert.Equal(new[] { null, "A", "b" }, copy);

            // The clone is taken before the removal, and its count of 2 afterwards shows that it
            // does not share storage with the original.
            DictionarySet<string> clone = (DictionarySet<string>)set.Clone();
            Assert.True(set.Remove("B"));
            Assert.False(set.Remove("B"));
            Assert.Equal(new[] { "A" }, set);
            Assert.Equal(2, clone.Count);
            Assert.True(clone.Contains("a"));
        }

        [Fact]
        public void SortedDictionarySetKeepsTheComparersOrder()
        {
            SortedDictionarySet<string> set = new SortedDictionarySet<string>(StringComparer.OrdinalIgnoreCase);
            set.Add("b");
            set.Add("C");
            set.Add("a");
            set.Add("B");
            // "B" is a duplicate of "b" and is dropped, and members come out in the comparer's
            // order, not the order of adding.
            Assert.Equal(new[] { "a", "b", "C" }, set);
            Assert.Same(StringComparer.OrdinalIgnoreCase, set.Comparer);

            // Clearing the original and then adding to the clone checks that the two sets stay
            // independent and share the same comparer instance.
            SortedDictionarySet<string> clone = (SortedDictionarySet<string>)set.Clone();
            set.Clear();
            clone.Add("A");
            Assert.Empty(set);
            Assert.Equal(new[] { "a", "b", "C" }, clone);
            Assert.Same(StringComparer.OrdinalIgnoreCase, clone.Comparer);
        }

        [Fact]
        public void ReadOnlyDictionaryShowsTheWrappedDictionaryAndRefusesChanges()
        {
            Dictionary<string, int> inner = new Dictionary<string, int>();
            ReadOnlyDictionary<string, int> view = new ReadOnlyDictionary<string, int>(inner);
            // The entry is added to inner after the view exists, so seeing it shows that the view
            // reads through rather than holding a copy.
            inner["a"] = 1;
            Assert.Equal(1, view["a"]);
            Assert.Equal(new[] { "a" }, view.Keys);
            Assert.True(view.IsReadOnly);

            KeyValuePair<string, int> pair = new KeyValuePair<string, int>("b", 2);
            Assert.Throws<NotSupportedException>(() => view.Add("b", 2));
            Assert.Throws<NotSupportedException>(() => view.Add(pair));
            Assert.Throws<NotSupportedException>(() => view["a"] = 2);
            Assert.Throws<NotSupportedException>(() => view.Remove("a"));
            Assert.Throws<NotSupportedException>(() => view.Remove(pair));
            Assert.Throws<NotSupportedException>(() => view.Clear());
            // After all the refused calls, inner still holds only "a".
            Assert.Single(inner);
            Assert.Throws<ArgumentNullException>(() => new ReadOnlyDictionary<string, int>(null));
        }
    }
}
