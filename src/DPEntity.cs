using System;
using System.Collections.Generic;
using UnityEngine;

	[ExecuteInEditMode]
	[AddComponentMenu("DP/DP Entity")]
	/// <summary>
	/// Base class for Entities, which can be added to a Level and recieve updates.
	/// </summary>
	public class DPEntity : MonoBehaviour
	{
		internal int layer;             //Rendering layer
		public int width,                       //Width of the entity, for collision.
			height,                     //Height of the entity, for collision.
			originX,                    //X origin of the entity's hitbox.
			originY;                    //Y origin of the entity's hitbox
		internal bool visible = true;

		public bool collidable = true;      //If the entity can collide with others. If false, collisions will always fail.
		/// <summary>
		/// Intrusive list links kept by DPEngine.AddType/RemoveType; Collide walks _typeNext from
		/// DPEngine._typeFirst[type].
		/// </summary>
		internal DPEntity _typeNext;         //The next entity with the same type as this one.
		internal DPEntity _typePrev;         //The previous entity with the same type as this one.

		private Mask _mask;
		public Mask mask
		{
			get
			{
				return _mask;
			}
			set
			{
				// Reassigning the same mask is a no-op, so AssignTo is not called twice.
				if (_mask == value)
				{
					return;
				}
				// The old mask is detached before the new one is attached, so a mask belongs to at
				// most one entity at a time.
				if (_mask != null)
				{
					_mask.AssignTo(null);
				}
				_mask = value;
				if (_mask != null)
				{
					_mask.AssignTo(this);
				}
			}
		}

		public string _type;            //Collision type

		/// <summary>
		/// Type of the Entity for collision checking.
		/// </summary>
		public string type
		{
			get
			{
				return _type;
			}
			set
			{

				// The type list must be left under the old value before _type changes, else
				// RemoveType would look in the wrong list.
				if (_type == value)
				{
					return;
				}
				if (_type != null)
				{
					DPEngine.RemoveType(this);
				}
					_type = value;
				if (_type != null)
				{
					DPEngine.AddType(this);
				}
			}
		}

		float _x, _y, _moveX, _moveY;
		Transform transf;
		Mask HITBOX = new Mask();
		void Init ()
		{
			HITBOX.AssignTo (this);    //To make the single-pixel hitting possible.
		}
		void OnEnable ()
		{
			// Only registered in play mode; ExecuteInEditMode would otherwise add editor instances
			// to the engine.
			if (!Application.isPlaying) {
				return;
			}
			DPEngine.AddEntity (this);
		}

		void OnDisable ()
		{
			if (!Application.isPlaying) {
				return;
			}
			DPEngine.RemoveEntity(this);
		}

		public void OnDestroy ()
		{
		}

		public delegate void CollideCallback(DPEntity other);
		public event CollideCallback onCollide;

		public void CollideNotify(DPEntity other)
		{
			if (onCollide != null)
				onCollide(other);
		}
		public delegate void CustomNormal(out Vector3 normal);
		public event CustomNormal onGetCustonNormal;

		/// <summary>
		/// Check for collision against a specific type with an offset, sets the normal for
		/// the first object it collides with
		/// </summary>
		/// <returns>The first Entity collided with, or null if none were collided.</returns>
		/// <param name="type">Type to check agaisnt.</param>
		/// <param name="x">X position to check.</param>
		/// <param name="y">Y position to check.</param>
		/// <param name="normal">out parameter, first collided entity normal 
		/// as a vector representing direction.</param>
		public DPEntity CollideNormal(string type, float x, float y, out Vector3 normal)
		{
			DPEntity e = Collide(type, x, y);
			if (e == null)
			{
				normal = normais[0];
				return null;
			}
			// A custom normal handler on the struck entity overrides the probe entirely.
			if (e.onGetCustonNormal != null)
			{
				e.onGetCustonNormal(out normal);
			}
			else
			{
				int flag = 0;
				flag |= (this.CollideWith(e, x - 1, y) != null) ? 1 : 0;
				flag |= (this.CollideWith(e, x + 1, y) != null) ? 2 : 0;
				flag |= (this.CollideWith(e, x, y - 1) != null) ? 4 : 0;
				flag |= (this.CollideWith(e, x, y + 1) != null) ? 8 : 0;

				normal = normais[flag];
			}
			return e;
		}

		/// <summary>
		/// Sixteen entries, one per flag combination; the index must stay in step with the bit
		/// values set in CollideNormal.
		/// </summary>
		Vector3[] normais = new Vector3[]{
			new Vector3(0, 0, 0),
			new Vector3(1, 0, 0), //flag = 1 LEFT
			new Vector3(-1, 0, 0), // 2 RIGHT
			new Vector3(0, 1, 0), // 3
			new Vector3(0, 1, 0), //  4 UP
			new Vector3(.707106f, .707106f, 0), // 5
			new Vector3(-.707106f, .707106f, 0), //6
			new Vector3(0, 1, 0), //  7
			new Vector3(0, -1, 0), // 8 DOWN
			new Vector3(.707106f, -.707106f, 0), // 9
			new Vector3(-.707106f, -.707106f, 0), // 10
			new Vector3(0, -1, 0), // 11
			new Vector3(1, 0, 0), //  12
			new Vector3(1, 0, 0), //  13
			new Vector3(-1, 0, 0), // 14
			new Vector3(0, -1, 0), // 15
		};


		/// <summary>
		/// Check for collision against a specific type with an offset.
		/// </summary>
		/// <returns>The first Entity collided with, or <c>null</c> if none were collided.</returns>
		/// <param name="type">Type to check agaisnt.</param>
		/// <param name="x">X position to check.</param>
		/// <param name="y">Y position to check.</param>
		public DPEntity Collide(string type)
		{
			return Collide(type, x, y);
		}
		public DPEntity Collide(string type, float x, float y)
		{
			if (!DPEngine._typeFirst.ContainsKey(type))
			{
				return null;
			}
			DPEntity e = DPEngine._typeFirst[type];
			if (e == null)
			{
				return null;
			}

			// The entity is moved to the test position so its mask is read at that place, and
			// every return path must restore _x/_y first.
			_x = this.x; _y = this.y;
			this.x = x; this.y = y;
			if (_mask == null)      //Faster if we don't have a mask
			{
			while (e != null)
					{
					// Bounding boxes overlap only on strict inequality, so boxes that merely share
					// an edge do not collide.
					if (e.collidable && e != this && x - originX + width > e.x - e.originX && y - originY + height > e.y - e.originY && x - originX < e.x - e.originX + e.width && y - originY < e.y - e.originY + e.height)
						{
							// Without a mask here, an unmasked other counts as a hit once boxes
							// overlap; a masked other is tested against this entity's one-pixel
							// HITBOX.
							if (e._mask == null || e._mask.Collide(HITBOX))
							{
								this.x = _x; this.y = _y;
								return e;
							}
						}
					e = e._typeNext;
				}
			}
			else
			{
			while (e != null)
			{
					if (e.collidable && e != this && x - originX + width > e.x - e.originX && y - originY + height > e.y - e.originY && x - originX < e.x - e.originX + e.width && y - originY < e.y - e.originY + e.height)
					{
						// The other's HITBOX stands in when it has no mask, so the mask test
						// always has two operands.
						if (_mask.Collide(e._mask != null ? e._mask : e.HITBOX))
						{
							this.x = _x; this.y = _y;
							return e;
						}
					}
					e = e._typeNext;
				}
			}
			this.x = _x; this.y = _y;
			return null;
		}

		/// <summary>
		/// Check for collision against a specific type with an offset and an exception.
		/// </summary>
		/// <returns>The first Entity collided with, or <c>null</c> if none were collided.</returns>
		/// <param name="type">Type to check agaisnt (ignoring exception type.</param>
		/// <param name="x">X position to check.</param>
		/// <param name="y">Y position to check.</param>
		/// <param name="exclude">Entity to exclude collision for.</param>
		public DPEntity Collide(string type, float x, float y, DPEntity exclude)
		{
			if (!DPEngine._typeFirst.ContainsKey(type))
			{
				return null;
			}
			DPEntity e = DPEngine._typeFirst[type];
			if (e == null)
			{
				return null;
			}

			_x = this.x; _y = this.y;
			this.x = x; this.y = y;
			if (_mask == null)      //Faster if we don't have a mask
			{
				while (e != null)
				{
					if (e.collidable && e != this && e != exclude && x - originX + width > e.x - e.originX && y - originY + height > e.y - e.originY && x - originX < e.x - e.originX + e.width && y - originY < e.y - e.originY + e.height)
					{
						if (e._mask == null || e._mask.Collide(HITBOX))
						{
							this.x = _x; this.y = _y;
							return e;
						}
					}
					e = e._typeNext;
				}
			}
			else
			{
				while (e != null)
				{
					if (e.collidable && e != this && e != exclude && x - originX + width > e.x - e.originX && y - originY + height > e.y - e.originY && x - originX < e.x - e.originX + e.width && y - originY < e.y - e.originY + e.height)
					{
						if (_mask.Collide(e._mask != null ? e._mask : e.HITBOX))
						{
							this.x = _x; this.y = _y;
							return e;
						}
					}
					e = e._typeNext;
				}
			}
			this.x = _x; this.y = _y;
			return null;
		}

		/// <summary>
		/// Check for collision against multiple types with an offset.
		/// </summary>
		/// <returns>The first Entity collided with, or <c>null</c> if none were collided.</returns>
		/// <param name="types">Types to check agaisnt.</param>
		/// <param name="x">X position to check.</param>
		/// <param name="y">Y position to check.</param>
		public DPEntity CollideTypes(string[] types, float x, float y)
		{
			DPEntity e;
			// Types are tried in array order and the first hit wins, so order sets which entity is
			// reported.
			foreach (string type in types) {
				e = Collide (type, x, y);
				if (e != null) {
					return e;
				}
			}
			return null;
		}

		/// <summary>
		/// Checks for collision with another Entity at a position.
		/// </summary>
		/// <returns><c>true</c>, if collide with was entitied, <c>false</c> otherwise.</returns>
		/// <param name="e">Entity to check collision with.</param>
		/// <param name="x">X position to place this Entity.</param>
		/// <param name="y">Y position to place this Entity.</param>
		public DPEntity CollideWith(DPEntity e, float x, float y)
		{
			// CollideWith skips the type list and ignores `e != this`; passing this entity itself
			// tests against its own box.
			_x = this.x; _y = this.y;
			this.x = x; this.y = y;
			if (e.collidable && x - originX + width > e.x - e.originX && y - originY + height > e.y - e.originY && x - originX < e.x - e.originX + e.width && y - originY < e.y - e.originY + e.height)
			{
				if (_mask == null)
				{
					if (e._mask == null || e._mask.Collide(HITBOX))
					{
						this.x = _x; this.y = _y;
						return e;
					}
					this.x = _x; this.y = _y;
					return null;
				}
				if (_mask.Collide(e._mask != null ? e._mask : e.HITBOX))
				{
					this.x = _x; this.y = _y;
					return e;
				}
			}
			this.x = _x; this.y = _y;
			return null;
		}

		/// <summary>
		/// Populates an array with all collided Entities of a type.
		/// </summary>
		/// <param name="type">Type to check for.</param>
		/// <param name="x">X position to place the Entity.</param>
		/// <param name="y">Y position to place the Entity.</param>
		/// <param name="array">Array or Vector to populate.</param>
		public void CollideInto(string type, float x, float y, List<DPEntity> array)
		{
			if (!DPEngine._typeFirst.ContainsKey(type))
			{
				return;
			}
			DPEntity e = DPEngine._typeFirst[type];
			if (e == null)
			{
				return;
			}

			// Results are appended, not cleared, so the caller owns emptying the list between
			// calls.
			_x = this.x; _y = this.y;
			this.x = x; this.y = y;
			if (_mask == null)      //Faster if we don't have a mask
			{
				while (e != null)
				{
					if (e.collidable && e != this && x - originX + width > e.x - e.originX && y - originY + height > e.y - e.originY && x - originX < e.x - e.originX + e.width && y - originY < e.y - e.originY + e.height)
					{
						if (e._mask == null || e._mask.Collide(HITBOX))
						{
							array.Add(e);
						}
					}
					e = e._typeNext;
				}
			}
			else
			{
				while (e != null)
				{
					if (e.collidable && e != this && x - originX + width > e.x - e.originX && y - originY + height > e.y - e.originY && x - originX < e.x - e.originX + e.width && y - originY < e.y - e.originY + e.height)
					{
						if (_mask.Collide(e._mask != null ? e._mask : e.HITBOX))
						{
							array.Add(e);
						}
					}
					e = e._typeNext;
				}
			}
			this.x = _x; this.y = _y;
		}

		/// <summary>
		/// Populates an array with all collided Entities of a type.
		/// </summary>
		/// <returns>How many entities were returned.</returns>
		/// <param name="type">Type to check for.</param>
		/// <param name="x">X position to place the Entity.</param>
		/// <param name="y">Y position to place the Entity.</param>
		/// <param name="array">Array to populate.</param>
		/// <param name="maxEntities">Max entities to place into the array.</param>
		public int CollideIntoArray(string type, float x, float y, DPEntity[] array, int maxEntities)
		{
			int amount = 0;
			if (!DPEngine._typeFirst.ContainsKey(type))
			{
				return amount;
			}
			DPEntity e = DPEngine._typeFirst[type];
			if (e == null)
			{
				return amount;
			}

			_x = this.x; _y = this.y;
			this.x = x; this.y = y;
			if (_mask == null)      //Faster if we don't have a mask
			{
				while (e != null)
				{
					if (e.collidable && e != this && x - originX + width > e.x - e.originX && y - originY + height > e.y - e.originY && x - originX < e.x - e.originX + e.width && y - originY < e.y - e.originY + e.height)
					{
						if (e._mask == null || e._mask.Collide(HITBOX))
						{
							// Hits past maxEntities are dropped silently; amount never exceeds
							// maxEntities.
							if(amount < maxEntities)
							array[amount++] = e;
						}
					}

					e = e._typeNext;
				}
			}
			else
			{
				while (e != null)
				{
					if (e.collidable && e != this && x - originX + width > e.x - e.originX && y - originY + height > e.y - e.originY && x - originX < e.x - e.originX + e.width && y - originY < e.y - e.originY + e.height)
					{
						if (_mask.Collide(e._mask != null ? e._mask : e.HITBOX))
						{
							if(amount < maxEntities)
								array[amount++] = e;
						}
					}

					e = e._typeNext;
				}
			}
			this.x = _x; this.y = _y;

			return amount;
		}

		/// <summary>
		/// Populates an array with all collided Entities of multiple types.
		/// </summary>
		/// <param name="types">Types to check for.</param>
		/// <param name="x">X position to place the Entity.</param>
		/// <param name="y">Y position to place the Entity.</param>
		/// <param name="array">Array or Vector to populate.</param>
		public void CollideTypesInto(string[] types, float x, float y, List<DPEntity> array)
		{
			foreach (string type in types) {
				CollideInto (type, x, y, array);
			}
		}

		/// <summary>
		/// Populates an array with all collided Entities of multiple types.
		/// </summary>
		/// <returns>How many entities were returned.</returns>
		/// <param name="types">Types to check for.</param>
		/// <param name="x">X position to place the Entity.</param>
		/// <param name="y">Y position to place the Entity.</param>
		/// <param name="array">Array to populate.</param>
		/// <param name="maxEntities">Max entities to place into the array.</param>
		public int CollideTypesIntoArray(string[] types, float x, float y, DPEntity[] array, int maxEntities = 30)
		{
			// Each type is collected into a scratch array and appended after the earlier types'
			// results, up to maxEntities in all.
			int amount = 0;
			DPEntity[] found = new DPEntity[maxEntities];
			foreach (string type in types) {
				int count = CollideIntoArray (type, x, y, found, maxEntities - amount);
				System.Array.Copy (found, 0, array, amount, count);
				amount += count;
			}
			return amount;
		}
		public delegate void MoveCollide(DPEntity e, int sign, out bool result);
		public event MoveCollide onMoveCollideX;
		public event MoveCollide onMoveCollideY;
		/// <summary>
		/// Called when MoveBy() results in a collision on the X-axis.
		/// </summary>
		/// <param name="e">First Entity collided with.</param>
		public virtual bool MoveCollideX(DPEntity e, int sign)
		{
			// With no handler, a collision stops movement (true means stop); a handler can return
			// false to push through.
			bool result = true;
			if (onMoveCollideX != null)
				onMoveCollideX(e, sign, out result);
			return result;
		}

		/// <summary>
		/// Called when MoveBy() results in a collision on the Y-axis.
		/// </summary>
		/// <param name="e">Entity collided with.</param>
		public virtual bool MoveCollideY(DPEntity e, int sign)
		{
			bool result = true;
			if (onMoveCollideY != null)
				onMoveCollideY(e, sign, out result);
			return result;
		}

		/// <summary>
		/// Moves this Entity along a Bresenham path
		/// </summary>
		/// <param name="x">X movement.</param>
		/// <param name="y">Y movement.</param>
		/// <param name="solidTypes">Types to check for collisions.</param>
		/// <param name="precision">Amount of steps to check for collisions.</param>
		public void MoveByBraseham2(float x, float y, string[] solidTypes = null, int precision = 1)
		{
			// Fractional remainders accumulate across calls and only whole pixels are moved.
			// Example: 0.4 per call moves nothing twice, then 1 on the third (1.2 rounds to 1, 0.2
			// remains).
			_moveX += x; _moveY += y;
			x = Mathf.Round(_moveX); y = Mathf.Round(_moveY);
			_moveX -= x; _moveY -= y;

			if (solidTypes != null)
			{
				int x0 = Mathf.RoundToInt(this.x), y0 = Mathf.RoundToInt(this.y);
				int x1 = x0 + Mathf.RoundToInt(x), y1 = y0 + Mathf.RoundToInt(y);

				// Steep lines swap x and y so the loop always steps along the longer axis;
				// coordinates are swapped back when moving.
				bool steep = Mathf.Abs(y1 - y0) > Mathf.Abs(x1 - x0);
				if (steep) {
					var tmp = x0; x0 = y0; y0 = tmp;
					tmp = x1; x1 = y1; y1 = tmp;
				}

				var dx = Mathf.Abs(x1 - x0);
				var dy = Mathf.Abs(y1 - y0);

				var error = dx / 2;
				var a = -1;

				var ystep = (y0 < y1 ? 1 : -1);
				var xstep = (x0 < x1 ? 1 : -1);
				while (x0 != x1)
				{
					// a starts at -1 so the start pixel is skipped; after that a move is issued
					// every precision steps.
					if (a >= precision)
					{
						if (steep)
						{
							MoveBy(y0 - this.x, x0 - this.y, solidTypes,true);

						}
						else
						{
							MoveBy(x0 - this.x, y0 - this.y, solidTypes,true);
						}
						a = 0;
					}
					error -= dy;
					if (error < 0)
					{
						y0 += ystep;
						error += dx;
					}
					x0 += xstep;
					a++;
				}

				// Final call lands exactly on the endpoint whatever precision skipped.
				if (steep)
				{
					MoveBy(y0 - this.x, x0 - this.y, solidTypes,true);
				}
				else
				{
					MoveBy(x0 - this.x, y0 - this.y, solidTypes,true);
				}
			}
			else
			{
				// Without solid types the whole-pixel move is done directly.
				MoveBy(x, y);
			}
		}
		public void MoveByBraseham(float x, float y, string[] solidTypes = null, int precision = 1)
		{
			// Without solid types the move is done directly with no path walk.
			if (solidTypes == null)
			{
				MoveBy(x, y);
				return;
			}
			
				int x0 = Mathf.RoundToInt(this.x), y0 = Mathf.RoundToInt(this.y);
				int x1 = x0 + Mathf.RoundToInt(x), y1 = y0 + Mathf.RoundToInt(y);

				bool steep = Mathf.Abs(y1 - y0) > Mathf.Abs(x1 - x0);
				if (steep)
				{
					var tmp = x0; x0 = y0; y0 = tmp;
					tmp = x1; x1 = y1; y1 = tmp;
				}

				var dx = Mathf.Abs(x1 - x0);
				var dy = Mathf.Abs(y1 - y0);

				var error = dx / 2;
				var a = -1;

				var ystep = (y0 < y1 ? 1 : -1);
				var xstep = (x0 < x1 ? 1 : -1);
				while (x0 != x1)
				{
					if (a >= precision)
					{
						if (steep)
						{
							this.MoveTo(y0, x0, solidTypes, true);

						}
						else
						{
							this.MoveTo(x0, y0, solidTypes, true);
						}
						a = 0;
					}
					error -= dy;
					if (error < 0)
					{
						y0 += ystep;
						error += dx;
					}
					x0 += xstep;
					a++;

					if (steep)
					{
						this.MoveTo(y0, x0, solidTypes, true);
					}
					else
					{
						this.MoveTo(x0, y0, solidTypes, true);
					}
				}
		}

		/// <summary>
		/// Moves this Entity by the specified values.
		/// </summary>
		/// <param name="x">X movement.</param>
		/// <param name="y">Y movement.</param>
		/// <param name="soldidTypes">Types to check for collisions.</param>
		/// <param name="sweep">If sweeping should be used (prevents fast-objects from tunneling through solids).</param>
		public void MoveBy(float x, float y, string[] solidTypes = null, bool sweep = false)
		{
			_moveX += x; _moveY += y;
			// Whole-pixel part of the accumulated motion; the remainder stays in _moveX/_moveY for
			// the next call.
			x = Mathf.RoundToInt(_moveX); y = Mathf.RoundToInt(_moveY);
			_moveX -= x; _moveY -= y;

			if (solidTypes != null)
			{
				DPEntity e;
				// X is resolved fully before Y, so a diagonal move slides along walls axis by
				// axis.
				if (x != 0)
				{
					// Without sweep, a single test at the destination decides; a clear destination
					// jumps there, which can pass through thin solids.
					if (sweep || CollideTypes(solidTypes, this.x + x, this.y) != null)
					{
						int sign = x > 0 ? 1 : -1;
						while (x != 0)
						{
							// Steps one pixel at a time; when the callback asks to stop, the
							// entity stays touching the solid.
							if ((e = CollideTypes(solidTypes, this.x + sign, this.y)) != null)
							{
								if (MoveCollideX(e, sign))
									break;
								else
									this.x += sign;
							}
							else
							{
								this.x += sign;
							}
							x -= sign;
						}
					}
					else
					{
						this.x += x;
					}
				}

				if (y != 0)
				{
					if (sweep || CollideTypes(solidTypes, this.x, this.y + y) != null)
					{
						int sign = y > 0 ? 1 : -1;
						while (y != 0)
						{
							if ((e = CollideTypes(solidTypes, this.x, this.y + sign)) != null)
							{
								if (MoveCollideY(e, sign))
									break;
								else
									this.y += sign;
							}
							else
							{
								this.y += sign;
							}
							y -= sign;
						}
					}
					else
					{
						this.y += y;
					}
				}
			}
			else
			{
				this.x += x;
				this.y += y;
			}
		}

		/// <summary>
		/// Moves this Entity to a specified position.
		/// </summary>
		/// <param name="x">X to move to.</param>
		/// <param name="y">Y to move to.</param>
		/// <param name="solidTypes">Types to check for collisions.</param>
		/// <param name="sweep">If sweeping should be used (prevents fast-objects from tunneling through solids).</param>
		public void MoveTo(float x, float y, string[] solidTypes = null, bool sweep = false)
		{
			MoveBy(x - this.x, y - this.y, solidTypes, sweep);
		}

		/// <summary>
		/// Sets the byte offset of the Entity's hitbox.
		/// </summary>
		/// <param name="width">Width of the hitbox.</param>
		/// <param name="height">Height of the hitbox.</param>
		/// <param name="originX">X origin of the hitbox.</param>
		/// <param name="originY">Y origin of the hitbox.</param>
		public void SetHitbox(int width, int height, int originX = 0, int originY = 0)
		{
			this.width = width;
			this.height = height;
			this.originX = originX;
			this.originY = originY;
		}

		/// <summary>
		/// Sets the x and y offset of the Entity's hitbox.
		/// </summary>
		/// <param name="originX">Origin x.</param>
		/// <param name="originY">Origin y.</param>
		public void SetOrigin(int originX, int originY)
		{
			this.originX = originX;
			this.originY = originY;
		}

		/// <summary>
		/// Centers the Entity origin.
		/// </summary>
		public void CenterOrigin()
		{
			// Integer division: an odd width of 5 gives origin 2.
			originX = width / 2;
			originY = height / 2;
		}

		/// <summary>
		/// Half the hitbox width.
		/// </summary>
		/// <returns>The width.</returns>
		public float halfWidth { get{return width / 2;} }

		/// <summary>
		/// Half the hitbox height.
		/// </summary>
		/// <returns>The height.</returns>
		public float halfHeight { get{return height / 2;} }

		/// <summary>
		/// The center x position of the hitbox.
		/// </summary>
		public float centerX { get{ return transform.position.x - originX + (width / 2);} }

		/// <summary>
		/// The center y position of the hitbox.
		/// </summary>
		public float centerY { get{ return transform.position.y - originY + (height / 2);} }
		/// <summary>
		/// Edges are measured from the hitbox origin; y grows upward, so bottom is y - originY.
		/// </summary>
		public float left { get{ return x - originX;} }
		public float right { get{ return x - originX + width;} }
		public float bottom { get{ return y - originY;} }
		public float top { get{ return y - originY + height;} }

		public Vector3 Center { get{ return new Vector3 (transform.position.x - originX + (width / 2), transform.position.y - originY + (height / 2), 0);} }
		public int HandleSize = 10;
		[SerializeField]
		Color hiboxColor = Color.white;
		void Awake ()
		{
			// Cached here because x and y read transf; they throw if used before Awake.
			transf = transform;
			Init ();
		}

		void OnDrawGizmos(){

			// A masked entity draws only its mask, not the box or centre handle.
			if (this.mask != null)
			{
				this.mask.DebugDraw();
				return;
			}

			float x = transform.position.x;
			float y = transform.position.y;
			Gizmos.color = UnityEngine.Color.red;
			//CENTER handle
			Gizmos.DrawLine (new Vector3 (x - HandleSize, y, 0), new Vector3 (x + HandleSize, y, 0));
			Gizmos.DrawLine (new Vector3 (x, y - HandleSize, 0), new Vector3 (x, y + HandleSize, 0));

			Gizmos.color = hiboxColor;
			Gizmos.DrawLine (new Vector3 (x - originX, y - originY, 0), new Vector3 (x - originX + width, y - originY, 0));
			Gizmos.DrawLine (new Vector3 (x - originX, y - originY + height, 0), new Vector3 (x - originX + width, y - originY + height, 0));

			Gizmos.DrawLine (new Vector3 (x - originX, y - originY, 0), new Vector3 (x - originX, y - originY + height, 0));
			Gizmos.DrawLine (new Vector3 (x - originX + width, y - originY, 0), new Vector3 (x - originX + width, y - originY + height, 0));
		}

		/// <summary>
		/// Whether an object is intersecting with another o
		/// </summary>
		/// <returns><c>true</c>, if intersection point was gotten, <c>false</c> otherwise.</returns>
		/// <param name="other">Other entity.</param>
		/// <param name="result">Result.</param>
		public bool GetIntersectionPoint(DPEntity other, out Rect result)
		{
			float e1b, e2b;
			float e1t, e2t;
			float e1l, e2l;
			float e1r, e2r;
			Rect e1r_ = new Rect();
			Rect e2r_ = new Rect();
			e1b = bottom;
			e2b = other.bottom;
			e1t = top;
			e2t = other.top;
			e1l = left;
			e2l = other.left;
			e1r = right;
			e2r = other.right;

			e1r_.x = e1l;
			e1r_.y = e1b;
			e1r_.width = e1r - e1l;
			e1r_.height = e1t - e1b;

			e2r_.x = e2l;
			e2r_.y = e2b;
			e2r_.width = e2r - e2l;
			e2r_.height = e2t - e2b;



			// Result rectangle comes from Tools.Intersects on the two hitbox rectangles.
			return Tools.Intersects (e1r_, e2r_, out result);
		}

		#region Getters and Setters
		public float x {
			get {
				return transf.position.x;
			}
			set {
				transf.position = new Vector3 (value, transf.position.y, transf.position.z);
			}
		}
		public float y {
			get {
				return transf.position.y;
			}
			set {
				transf.position = new Vector3 (transf.position.x, value, transf.position.z);
			}
		}
		#endregion
	}
