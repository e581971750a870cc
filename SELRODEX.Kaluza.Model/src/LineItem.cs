/*
 * A single line annotation (two end points, line type, style, thickness, fill color and a selected
 * flag) that belongs to a LineItemList. Every setter except LineType, plus CopyTo and Normalize,
 * writes through Constrained rather than to this instance. Constrained finds this item's index in
 * its owner and applies the change, via the owner list and SheetItem.Constrained, to the item at
 * that index. Equality and the hash cover all stored values, including the selection bit, but not
 * the owner.
 */
namespace SELRODEX.Kaluza.Model
{
	public sealed class LineItem : System.IEquatable<LineItem>, ISelectable
	{
		public bool IsSelected
		{
			get { return _BitField.Get(IS_SELECTED); }
			set
			{
				Constrained(a =>
				{
					a._BitField.Set(IS_SELECTED, value);
				});
			}
		}

		public LineItemList Owner
		{
			get { return _Owner; }
		}

		public LineItemType LineType
		{
			get { return _LineType; }
			set
			{
				// Silently ignores a value equal to the current one or one not defined in
				// LineItemType; the field is written here directly, not through Constrained.
				if (_LineType == value || !System.Enum.IsDefined(typeof(LineItemType), value))
					return;
				_LineType = value;
			}
		}

		public ColorPattern FillColor
		{
			get
			{
				return _FillColor;
			}
			set
			{
				Constrained(a =>
				{
					a._FillColor = value;
				});
			}
		}

		public LineStyle LineStyle
		{
			get
			{
				return _LineStyle;
			}
			set
			{
				Constrained(a =>
				{
					a._LineStyle = value;
				});
			}
		}

		public double LineThickness
		{
			get
			{
				return _LineThickness;
			}
			set
			{
				Constrained(a =>
				{
					a._LineThickness = value;
				});
			}
		}

		public double X0
		{
			get
			{
				return _X0;
			}
			set
			{
				Constrained(a =>
				{
					a._X0 = value;
				});
			}
		}

		public double X1
		{
			get
			{
				return _X1;
			}
			set
			{
				Constrained(a =>
				{
					a._X1 = value;
				});
			}
		}

		public double Y0
		{
			get
			{
				return _Y0;
			}
			set
			{
				Constrained(a =>
				{
					a._Y0 = value;
				});
			}
		}

		public double Y1
		{
			get
			{
				return _Y1;
			}
			set
			{
				Constrained(a =>
				{
					a._Y1 = value;
				});
			}
		}

		public void CopyTo(LineItem other)
		{
			if (other == null)
			{
				throw new System.ArgumentNullException("other");
			}
			// Each field is copied in its own Constrained call on other, so if other is not in its
			// owner's list nothing is copied; LineType is copied without the IsDefined check its
			// setter applies.
			other.Constrained(a =>
			{
				this._BitField.CopyTo(a._BitField);
			});

			other.Constrained(a =>
			{
				a._X0 = this._X0;
			});

			other.Constrained(a =>
			{
				a._X1 = this._X1;
			});

			other.Constrained(a =>
			{
				a._Y0 = this._Y0;
			});

			other.Constrained(a =>
			{
				a._Y1 = this._Y1;
			});

			other.Constrained(a =>
			{
				a._LineType = this._LineType;
			});

			other.Constrained(a =>
			{
				a._LineStyle = this._LineStyle;
			});

			other.Constrained(a =>
			{
				a._LineThickness = this._LineThickness;
			});

			other.Constrained(a =>
			{
				a._FillColor = this._FillColor;
			});
		}

		public bool Equals(LineItem other)
		{
			return other != null
				&& object.Equals(this._BitField, other._BitField)
				&& object.Equals(this._X0, other._X0)
				&& object.Equals(this._X1, other._X1)
				&& object.Equals(this._Y0, other._Y0)
				&& object.Equals(this._Y1, other._Y1)
				&& object.Equals(this._FillColor, other._FillColor)
				&& object.Equals(this._LineStyle, other._LineStyle)
				&& object.Equals(this._LineThickness, other._LineThickness)
				&& object.Equals(this._LineType, other._LineType);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as LineItem);
		}

		public override int GetHashCode()
		{
			return this._BitField.GetHashCode()
				^ this._X0.GetHashCode()
				^ this._X1.GetHashCode()
				^ this._Y0.GetHashCode()
				^ this._Y1.GetHashCode()
				^ this._LineType.GetHashCode()
				^ this._LineStyle.GetHashCode()
				^ this._LineThickness.GetHashCode()
				^ this._FillColor.GetHashCode();
		}

		/// <summary>
		/// Orders each coordinate pair so the 0 end is not greater than the 1 end; X0 = 5, X1 = 2
		/// becomes X0 = 2, X1 = 5.
		/// </summary>
		public void Normalize()
		{
			if (this._X0 > this._X1)
			{
				// The old X0 is saved first because the following write overwrites it before X1 is
				// set.
				var x = this._X0;
				Constrained(a => {
					a._X0 = a._X1;
				});
				Constrained(a => {
					a._X1 = x;
				});
			}
			if (this._Y0 > this._Y1)
			{
				var y = this._Y0;
				Constrained(a => {
					a._Y0 = a._Y1;
				});
				Constrained(a => {
					a._Y1 = y;
				});
			}
		}

		internal BitField BitField
		{
			get
			{
				return _BitField;
			}
		}

		/// <summary>
		/// The lineStyle parameter sets LineType, not LineStyle; new items start with a Solid
		/// style, thickness 1 and a ColorPattern of (0, 0, 0).
		/// </summary>
		internal LineItem(LineItemList owner, LineItemType lineStyle)
		{
			this._BitField = new BitField();
			this._Owner = owner;
			this._LineType = lineStyle;
			this._LineStyle = LineStyle.Solid;
			this._LineThickness = 1;
			this._FillColor = new ColorPattern(0, 0, 0);
		}

		/// <summary>
		/// FindInstance matches by reference, so only this exact object is found. The action
		/// receives a[index], the item at the same position in the list the owner passes in, which
		/// is why callers write through a rather than this. A negative index makes the call do
		/// nothing.
		/// </summary>
		internal void Constrained(System.Action<LineItem> action)
		{
			var index = this._Owner.FindInstance(this);
			if (index >= 0)
			{
				this._Owner.Constrained(a =>
				{
					action(a[index]);
				});
			}
		}

		/// <summary>
		/// Key into _BitField for the selected flag, which takes part in equality through the
		/// BitField comparison.
		/// </summary>
		private const int IS_SELECTED = 1;
		private LineItemType _LineType;
		private ColorPattern _FillColor;
		private LineStyle _LineStyle;
		private double _LineThickness;
		private readonly BitField _BitField;
		private LineItemList _Owner;
		private double _X0;
		private double _Y0;
		private double _X1;
		private double _Y1;
	}
}
