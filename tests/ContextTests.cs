/*
 * Tests Context, a store whose entities each hold components by type, and Mask256, a 256-bit set.
 * Components are added, iterated with ForEach, removed and destroyed, and the handles are checked
 * afterwards.
 */
using System.Collections.Generic;
using Gaia.Engine;
using Xunit;

namespace Tests
{
	public class ContextTests
	{
		struct Pos { public int X; }
		struct Vel { public int X; }

		[Fact]
		public void AddFindAndRemoveComponents()
		{
			var ctx = new Context(2);
			var a = ctx.Create();
			var b = ctx.Create();
			var c = ctx.Create(); // grows past the initial capacity
			ctx.Add<Pos>(a).X = 1;
			ctx.Add<Pos>(b).X = 2;
			ctx.Add<Vel>(b).X = 10;
			ctx.Add<Pos>(c).X = 3;
			ctx.Add<Vel>(c).X = 20;

			// Only b and c have both Pos and Vel, so their X becomes 2+10=12 and 3+20=23, while a
			// keeps 1.
			ctx.ForEach((EntityID e, ref Pos p, ref Vel v) => p.X += v.X);
			var seen = new List<int>();
			ctx.ForEach((EntityID e, ref Pos p) => seen.Add(p.X));
			// Sorting makes the check independent of the order ForEach visits entities.
			seen.Sort();
			Assert.Equal(new[] { 1, 12, 23 }, seen);

			ctx.Remove<Vel>(b);
			Assert.False(ctx.Has<Vel>(b));
			Assert.True(ctx.Has<Pos>(b));
			// Once Vel is gone, Get, For and a second Remove for it all throw.
			Assert.Throws<System.Exception>(() => ctx.Get<Vel>(b));
			Assert.Throws<System.Exception>(() => ctx.For(b, (EntityID e, ref Pos p, ref Vel v) => { }));
			Assert.Throws<System.Exception>(() => ctx.Remove<Vel>(b));

			// A reused slot starts with no components.
			ctx.Destroy(c);
			var d = ctx.Create();
			// d takes c's index, yet the old handle c no longer exists.
			Assert.Equal(c.Index, d.Index);
			Assert.False(ctx.Has<Pos>(d));
			Assert.False(ctx.Exists(c));
		}

		[Fact]
		public void DefaultHandleAndRepeatedInitLeaveEntitiesAlone()
		{
			var ctx = new Context(2);
			// Slot 0 is free, and a default handle names no entity in it.
			Assert.False(ctx.Exists(default));
			Assert.Throws<System.Exception>(() => ctx.Destroy(default));
			var a = ctx.Create();
			ctx.Add<Pos>(a).X = 1;
			// Init on a type already in use keeps the value set before.
			ctx.Init<Pos>();
			Assert.Equal(1, ctx.Get<Pos>(a).X);
		}

		[Fact]
		public void MaskBitsSpanAllWords()
		{
			Mask256 mask = default, query = default;
			// The bits sit at both ends and on either side of 63 and 64.
			foreach (var i in new[] { 0, 63, 64, 200, 255 })
				mask.Set(i, true);
			Assert.True(mask.IsSet(64) && mask.IsSet(255) && !mask.IsSet(1) && !mask.IsSet(65));

			query.Set(63, true);
			query.Set(200, true);
			// Contains asks whether every bit of query is set in mask; 201 is not, so it then
			// fails.
			Assert.True(mask.Contains(ref query));
			query.Set(201, true);
			Assert.False(mask.Contains(ref query));

			mask.Set(63, false);
			Assert.False(mask.IsSet(63));
			// In ToString, character 255 shows bit 255.
			Assert.Equal('1', mask.ToString()[255]);
		}
	}
}
