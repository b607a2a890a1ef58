/*
 * Exercises the property bag through its public calls: colon-separated keys that route into a
 * nested container, typed getters and their fallbacks, defaults, containers shared between two
 * wrappers or copied, a list of bags with change tracking, lookups and sorting, the key
 * comparator, and object identifiers parsed from a type and an id. Each test builds its own
 * objects, so none depends on state left by another.
 */
using System;
using System.Collections;
using com.belrovex.om;
using com.belrovex.props;
using Xunit;

namespace Belrovex.Tests
{
	public class PropsTests
	{
		[Fact]
		public void ColonKeysReachNestedContainersAndNullRemoves()
		{
			Props p = new Props();
			Props inner = new Props();
			// Storing the inner bag's container under "h" is what makes later "h:..." keys resolve
			// into it; "a" holds nothing, so "a:b" stays a flat key.
			p.setProperty("h", inner.PropsContainer);
			p.setProperty("h:x", "1");
			Assert.Equal("1", inner.getString("x"));
			Assert.Equal("1", p.getString("h:x"));
			p.setProperty("a:b", "flat");
			Assert.Equal("flat", p.getString("a:b"));
			// Setting null is expected to delete the key inside the nested container rather than
			// store a null.
			p.setProperty("h:x", null);
			Assert.False(inner.hasProperty("x"));
			// removeProperty reports whether something was removed, so a second call on the same
			// key returns false.
			Assert.True(p.removeProperty("a:b"));
			Assert.False(p.removeProperty("a:b"));

			// A prefix with a plain value keeps "plain:k" as a key of its own.
			p.setProperty("plain", "v");
			p.setProperty("plain:k", "w");
			Assert.Equal("w", p.getString("plain:k"));
			Assert.Equal("v", p.getString("plain"));
			Assert.True(p.removeProperty("plain:k"));
			// A missing key reads as the empty string, not null.
			Assert.Equal("", p.getString("plain:k"));
		}

		[Fact]
		public void TypedReadsDefaultsAndSharedContainers()
		{
			Props p = new Props();
			// The padded value shows that getInteger tolerates surrounding spaces while getString
			// keeps them.
			p.setProperty("n", " 5000 ");
			p.setInteger("m", 7);
			p.setProperty("t", "TRUE");
			p.setBoolean("f", false);
			Assert.Equal(5000, p.getInteger("n"));
			Assert.Equal(7, p.getInteger("m"));
			Assert.Equal(0, p.getInteger("missing"));
			Assert.True(p.getBoolean("t"));
			Assert.False(p.getBoolean("f"));
			Assert.Equal("", p.getString("missing"));
			Assert.Equal("5000", p.getTrimmedString("n"));
			// setDefault only fills keys without a value: "n" keeps " 5000 " and "d" gets "2".
			p.setDefault("n", "1");
			p.setDefault("d", "2");
			Assert.Equal(" 5000 ", p.getString("n"));
			Assert.Equal("2", p.getString("d"));

			// Both wrappers hold the same container, so a write through one is visible through the
			// other.
			Props same = new Props(p.PropsContainer);
			same.setProperty("shared", "yes");
			Assert.Equal("yes", p.getString("shared"));
			// Six keys: n, m, t, f, d and shared.
			Assert.Equal(6, p.Keys.Count);

			PropsContainer copied = new PropsContainer();
			copied.copy(p.PropsContainer);
			Assert.Equal("yes", copied.getProperty("shared"));
			Assert.Equal(6, new Props(copied).Keys.Count);
		}

		[Fact]
		public void PropsListTracksChangesFindsListsSortsAndRemoves()
		{
			PropsList list = new PropsList();
			// Bags from createProps and from addProps both belong to the list, as the two matches
			// on "kind" show.
			Props a = list.createProps();
			a.setProperty("name", "b");
			a.setProperty("kind", "x");
			Props b = new Props();
			b.setProperty("name", "a");
			b.setProperty("kind", "x");
			list.addProps(b);
			Assert.True(list.needsToSave());

			list.resetNeedsToSave();
			// After a reset, editing a member bag marks the list dirty again.
			a.setProperty("name", "c");
			Assert.True(list.needsToSave());

			Assert.Same(b, list.getProps("name", "a"));
			Assert.Null(list.getProps("name", "z"));
			Assert.Equal(2, list.listProps("kind", "x").Count);
			// The third argument sorts matches by "name": b ("a") comes before a ("c").
			ArrayList sorted = list.listProps("kind", "x", "name");
			Assert.Same(b, sorted[0]);
			Assert.Same(a, sorted[1]);

			list.resetNeedsToSave();
			// Removal marks the list dirty, and a removed bag no longer does so when it changes.
			Assert.True(list.removeProps("name", "c"));
			Assert.True(list.needsToSave());
			list.resetNeedsToSave();
			a.setProperty("name", "d");
			Assert.False(list.needsToSave());
			Assert.True(list.removeProps(b));
			list.resetNeedsToSave();
			b.setProperty("name", "e");
			Assert.False(list.needsToSave());
			Assert.False(list.removeProps(b));
			Assert.Empty(list.listProps());
		}

		/// <summary>
		/// Builds a bag holding one value under "k", the key the comparator reads.
		/// </summary>
		static Props with(object value)
		{
			Props p = new Props();
			p.setProperty("k", value);
			return p;
		}

		[Fact]
		public void ComparatorComparesSameTypesNativelyAndMixedTypesAsText()
		{
			PropsComparator c = new PropsComparator("k");
			// Two ints compare as numbers (9 < 10), but an int against a long compares as text,
			// where "9" sorts after "10".
			Assert.True(c.Compare(with(9), with(10)) < 0);
			Assert.True(c.Compare(with(9), with(10L)) > 0);
			Assert.True(c.Compare(with(true), with(false)) > 0);
			Assert.True(c.Compare(with("B"), with("a")) < 0);
			Assert.True(c.Compare(with(2.5), with(10.0)) < 0);
			// A second argument that is not a bag is refused, and comparators on the same key are
			// equal.
			Assert.Throws<ArgumentException>(() => c.Compare(with(1), "no"));
			Assert.Equal(new PropsComparator("k"), c);
		}

		[Fact]
		public void ObjectIDParsesTypeAndIdAroundTheFirstBar()
		{
			// Only the first bar splits the text, so the id keeps its own bar.
			ObjectID id = new ObjectID("props_session|ID|2");
			Assert.Equal("props_session", id.Type);
			Assert.Equal("ID|2", id.ID);
			Assert.True(id.Equals("props_session|ID|2"));
			Assert.Equal(new ObjectID("props_session", "ID|2"), id);
			Assert.Throws<SystemException>(() => new ObjectID("|b"));
			Assert.Throws<SystemException>(() => new ObjectID("a|"));
			Assert.Throws<SystemException>(() => new ObjectID(""));
			// The two-argument constructor fails differently on an empty id than the one-argument
			// form does on bad text.
			Assert.Throws<NullReferenceException>(() => new ObjectID("a", ""));
			Assert.Equal("props_session", new PropsType("session").Type);
		}
	}
}
