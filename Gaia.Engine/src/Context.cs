/*
 * Stores entities as slot indices paired with growing IDs, and their struct components in one
 * array per component type indexed by slot. Each slot has a Mask256 recording which component
 * types it holds, each type getting a bit on first use, up to 256 types. Create hands out free
 * slots and doubles storage when none remain, Destroy and Remove only clear the ID or the bit, and
 * Add grows a component array lazily to match. For and ForEach build a mask of the requested types
 * and pass matching components by ref to a callback, which edits them in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gaia.Engine
{
public class Context
{
	/// <summary>
	/// Callback shapes for Add, For and ForEach; components arrive by ref, so writes land in the
	/// component arrays.
	/// </summary>
	public delegate void Comp<T1>(EntityID ent, ref T1 comp1)
		where T1 : struct;
	public delegate void Comp<T1, T2>(EntityID ent, ref T1 comp1, ref T2 comp2)
		where T1 : struct
		where T2 : struct;
	public delegate void Comp<T1, T2, T3>(EntityID ent, ref T1 comp1, ref T2 comp2, ref T3 comp3)
		where T1 : struct
		where T2 : struct
		where T3 : struct;
	
	private class ComponentInfo
	{
		/// <summary>
		/// Typed as System.Array so arrays of different T share one dictionary; readers cast back
		/// to T[]. Its length can trail entities.Length until the next Add of that type.
		/// </summary>
		public Array Array;
		public int FlagIndex;
	}

	/// <summary>
	/// Create pre-increments, so the first ID issued is 2; IDs grow with each Create, which sets a
	/// reused slot apart from older handles and from 0, the free-slot marker.
	/// </summary>
	private int nextID = 1;
	private int nextFlagIndex = 0;
	private EntityID[] entities;
	private Mask256[] componentFlags;
	/// <summary>
	/// Used as a stack: Pop takes from the end.
	/// </summary>
	private List<int> freeIndices = new List<int>();
	private Dictionary<Type, ComponentInfo> componentInfo = new Dictionary<Type, ComponentInfo>();
	
	public Context(int initialEntityCapacity)
	{
		entities = new EntityID[initialEntityCapacity];
		componentFlags = new Mask256[initialEntityCapacity];
		
		// Pushed in descending order so Pop hands out index 0 first; with capacity 32 the list
		// reads 31 down to 0.
		for (int i = initialEntityCapacity - 1; i >= 0; i--)
		{
			freeIndices.Add(i);
		}
	}
	
	public Context()
		: this(32)
	{
		
	}
	
	public bool Exists(EntityID ent)
	{
		if (ent.Index < 0 || ent.Index >= entities.Length)
		{
			return false;
		}
		// Comparing IDs rejects stale handles whose slot has since been reused, and ID 0 a free slot.
		return ent.ID != 0 && entities[ent.Index].ID == ent.ID;
	}
	
	private void EnsureExists(ref EntityID ent)
	{
		// Same test as Exists, but throws instead of returning false.
		if (ent.ID == 0 || ent.Index < 0 || ent.Index >= entities.Length || entities[ent.Index].ID != ent.ID)
		{
			throw new Exception("Entity does not exist.");
		}
	}

	public EntityID Create()
	{
		if (freeIndices.Count == 0)
		{
			int lastIndex = entities.Length;
			// Doubles storage: 32 slots become 64, and indices 63 down to 32 are pushed so 32
			// comes out next. Component arrays are not grown here; Add does that when needed.
			Array.Resize(ref entities, lastIndex * 2);
			Array.Resize(ref componentFlags, lastIndex * 2);
			
			// add the range at the end of the list
			for (int i = entities.Length - 1; i >= lastIndex; i--)
			{
				freeIndices.Add(i);
			}
		}

		EntityID ent;
		ent.Index = freeIndices.Pop();
		ent.ID = ++nextID;
		entities[ent.Index] = ent;
		// Clears flags left by the slot's previous occupant, since Destroy and DestroyAll leave
		// them set.
		componentFlags[ent.Index] = default(Mask256);
		return ent;
	}

	public void Destroy(EntityID ent)
	{
		EnsureExists(ref ent);
		
		// ID 0 frees the slot; component values and flags stay until Create reuses it.
		entities[ent.Index].ID = 0;
		freeIndices.Add(ent.Index);
	}
	
	public void DestroyAll()
	{
		Array.Clear(entities, 0, entities.Length);
		freeIndices.Clear();
		// Rebuilt in ascending order, unlike the constructor, so Pop now hands out the highest
		// index first.
		freeIndices.AddRange(Enumerable.Range(0, entities.Length));
	}
	
	private void Init<T>(out ComponentInfo info, out T[] arr)
		where T : struct
	{
		// 256 matches the bit count of Mask256; flag indices are given out in first-use order per
		// Context.
		if (nextFlagIndex == 256)
		{
			throw new Exception("Exceeded max component count.");
		}
		
		info = new ComponentInfo();
		info.Array = Array.CreateInstance(typeof(T), entities.Length);
		info.FlagIndex = nextFlagIndex++;
		componentInfo[typeof(T)] = info;
		arr = (T[])info.Array;
	}
	
	public void Init<T>()
		where T : struct
	{
		// Registers T ahead of use; a known type keeps its existing flag index.
		if (!componentInfo.ContainsKey(typeof(T)))
			this.Init(out var info, out T[] arr);
	}
	
	public ref T Add<T>(EntityID ent)
		where T : struct
	{
		EnsureExists(ref ent);
		
		ComponentInfo info;
		T[] arr;
		if (componentInfo.TryGetValue(typeof(T), out info))
		{
			// make sure the array is big enough
			arr = (T[])info.Array;
			// Only Add grows a component array and only Add sets a flag, so a slot whose flag is
			// set lies inside that array; Get, For and ForEach index it on that basis.
			if (arr.Length < entities.Length)
			{
				Array.Resize(ref arr, entities.Length);
				info.Array = arr;
			}
		}
		else
		{
			this.Init(out info, out arr);
		}
		
		// init the component
		arr[ent.Index] = default(T);
		
		// turn on the flag
		componentFlags[ent.Index].Set(info.FlagIndex, true);
		// The ref points into the current array; if a later Add grows this array, storage moves to
		// a new one that the old ref does not reach.
		return ref arr[ent.Index];
	}
	
	public void Add<T>(EntityID ent, Comp<T> func)
		where T : struct
	{
		func(ent, ref Add<T>(ent));
	}

	public void Remove<T>(EntityID ent)
		where T : struct
	{
		EnsureExists(ref ent);
		
		if (!componentInfo.TryGetValue(typeof(T), out var info) || !componentFlags[ent.Index].IsSet(info.FlagIndex))
		{
			throw new Exception("Entity does not have this component.");
		}
		
		// Only the bit is cleared; the old value stays in the array until a later Add overwrites
		// it.
		componentFlags[ent.Index].Set(info.FlagIndex, false);
	}
	
	public bool Has<T>(EntityID ent)
		where T : struct
	{
		return componentInfo.TryGetValue(typeof(T), out var info) && componentFlags[ent.Index].IsSet(info.FlagIndex);
	}

	public ref T Get<T>(EntityID ent)
		where T : struct
	{
		EnsureExists(ref ent);
		
		if (!componentInfo.TryGetValue(typeof(T), out var info) || !componentFlags[ent.Index].IsSet(info.FlagIndex))
		{
			throw new Exception("Entity does not have this component.");
		}
		return ref (info.Array as T[])[ent.Index];
	}
	
	private T[] GetArray<T>(ref Mask256 mask)
		where T : struct
	{
		// A type first seen here is registered, so no entity carries its bit yet: For then throws
		// and ForEach visits nothing.
		if (!componentInfo.TryGetValue(typeof(T), out var info))
		{
			Init(out info, out T[] arr);
			mask.Set(info.FlagIndex, true);
			return arr;
		}
		mask.Set(info.FlagIndex, true);
		return info.Array as T[];
	}

	public void For<T1>(EntityID ent, Comp<T1> func)
		where T1 : struct
	{
		EnsureExists(ref ent);

		Mask256 mask = default(Mask256);
		var arr1 = GetArray<T1>(ref mask);
		
		// Contains requires every requested bit to be set on the entity.
		if (!componentFlags[ent.Index].Contains(ref mask))
		{
			throw new Exception("Entity does not have the requested component.");
		}
		func(ent, ref arr1[ent.Index]);
	}

	public void For<T1, T2>(EntityID ent, Comp<T1, T2> func)
		where T1 : struct
		where T2 : struct
	{
		EnsureExists(ref ent);

		Mask256 mask = default(Mask256);
		var arr1 = GetArray<T1>(ref mask);
		var arr2 = GetArray<T2>(ref mask);
		
		if (!componentFlags[ent.Index].Contains(ref mask))
		{
			throw new Exception("Entity does not have the requested component.");
		}
		func(ent, ref arr1[ent.Index], ref arr2[ent.Index]);
	}

	public void For<T1, T2, T3>(EntityID ent, Comp<T1, T2, T3> func)
		where T1 : struct
		where T2 : struct
		where T3 : struct
	{
		EnsureExists(ref ent);

		Mask256 mask = default(Mask256);
		var arr1 = GetArray<T1>(ref mask);
		var arr2 = GetArray<T2>(ref mask);
		var arr3 = GetArray<T3>(ref mask);
		
		if (!componentFlags[ent.Index].Contains(ref mask))
		{
			throw new Exception("Entity does not have the requested component.");
		}
		func(ent, ref arr1[ent.Index], ref arr2[ent.Index], ref arr3[ent.Index]);
	}

	public void ForEach<T1>(Comp<T1> func)
		where T1 : struct
	{
		Mask256 mask = default(Mask256);
		var arr1 = GetArray<T1>(ref mask);
		
		// Walks all slots in index order; for a live slot entities[i].Index equals i, since Create
		// stores each handle at its own index. Free slots hold ID 0 and are skipped.
		for (int i = 0; i < entities.Length; i++)
		{
			var ent = entities[i];
			if (ent.ID <= 0)
				continue;
			
			if (componentFlags[ent.Index].Contains(ref mask))
			{
				func(ent, ref arr1[ent.Index]);
			}
		}
	}

	public void ForEach<T1, T2>(Comp<T1, T2> func)
		where T1 : struct
		where T2 : struct
	{
		Mask256 mask = default(Mask256);
		var arr1 = GetArray<T1>(ref mask);
		var arr2 = GetArray<T2>(ref mask);
		
		for (int i = 0; i < entities.Length; i++)
		{
			var ent = entities[i];
			if (ent.ID <= 0)
				continue;
			
			if (componentFlags[ent.Index].Contains(ref mask))
			{
				func(ent, ref arr1[ent.Index], ref arr2[ent.Index]);
			}
		}
	}

	public void ForEach<T1, T2, T3>(Comp<T1, T2, T3> func)
		where T1 : struct
		where T2 : struct
		where T3 : struct
	{
		Mask256 mask = default(Mask256);
		var arr1 = GetArray<T1>(ref mask);
		var arr2 = GetArray<T2>(ref mask);
		var arr3 = GetArray<T3>(ref mask);
		
		for (int i = 0; i < entities.Length; i++)
		{
			var ent = entities[i];
			if (ent.ID <= 0)
				continue;
			
			if (componentFlags[ent.Index].Contains(ref mask))
			{
				func(ent, ref arr1[ent.Index], ref arr2[ent.Index], ref arr3[ent.Index]);
			}
		}
	}
}

}
