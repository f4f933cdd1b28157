/*
 * A WinForms base control that rebuilds its clickable hit regions on every paint and can draw a
 * one-pixel border on any chosen edges. OnPaint creates a fresh map, runs the base painting
 * (during which AddHitRegion fills that map), then makes it the live map for lookups. On each
 * mouse move, the highest-Z region under the pointer sets the cursor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
	public class MyUserControl : UserControl
	{
		#region Hit Region

		/// <summary>
		/// Live map that lookups read; it is replaced after each paint.
		/// </summary>
		private Dictionary<Rectangle, HitRegion > m_hitRegions;
		/// <summary>
		/// Map being filled by the paint in progress; it is only created at the start of OnPaint.
		/// </summary>
		private Dictionary<Rectangle, HitRegion > m_tempHitRegions;

		public class HitRegion
		{
			public string Name;
			public object Data;
			public Cursor Cursor;

			public int Z;

			public HitRegion( string name, object data, int z, Cursor cursor )
			{
				Name = name;

				Data = data;
				Z = z;
				Cursor = cursor;
			}

			public HitRegion( string name, object data, int z ) : this( name, data, z, null ) {}

			public HitRegion( string name, object data, Cursor cursor ) : this( name, data, 0, cursor ) {}

			public HitRegion( string name, object data ) : this( name, data, 0, null ) {}

		}

		#endregion		

		#region Border

		private Borders m_borders;

		private Color m_borderColour = Color.Black;

		public MyUserControl()
		{
			SetStyle( ControlStyles.AllPaintingInWmPaint, false );
			SetStyle( ControlStyles.ResizeRedraw, true );
			SetStyle( ControlStyles.UserPaint, true );			
			SetStyle( ControlStyles.SupportsTransparentBackColor, true );		
			
			MouseMove += OnMouseMove;
		}

		private void OnMouseMove( object sender, MouseEventArgs e )
		{
			var hr = GetHitRegionAt( e.Location );

			// With no region, or a region without a cursor, the pointer reverts to the default.
			Cursor = ( hr != null && hr.Cursor != null ) ? hr.Cursor : Cursors.Default;


		}

		/// <summary>
		/// Bit flags that combine; for example, BorderLeft | BorderTop = 0x5.
		/// </summary>
		public enum Borders
		{
			BorderNone = 0,
			BorderLeft = 0x1,
			BorderRight = 0x2,
			BorderTop = 0x4,
			BorderBottom = 0x8,
			BorderAll = 0xF,
		}

		public Borders BorderEdges
		{
			get
			{
				return m_borders;
			}

			set
			{
				m_borders = value;
			}
		}

		public Color BorderColour
		{
			get
			{
				return m_borderColour;
			}

			set
			{
				m_borderColour = value;
			}
		}


		protected override void OnPaint( PaintEventArgs e )
		{
			// This is created before base.OnPaint, so Paint handlers that call AddHitRegion write
			// into the new map.
			m_tempHitRegions = new Dictionary<Rectangle, HitRegion>();

			base.OnPaint( e );

			m_hitRegions = m_tempHitRegions;

			if ( BorderEdges != Borders.BorderNone )
			{
				var hdc = e.Graphics.GetHdc();

				var graphics = Graphics.FromHdc( hdc );

				// Each flagged edge gets width 1 and the others width 0. For 0x5, only the left
				// and top edges are drawn.
				ControlPaint.DrawBorder(
					graphics, 
					new Rectangle( 0,0, Width, Height ), 
					BorderColour,( ( BorderEdges & Borders.BorderLeft   ) > 0 ) ? 1 : 0, ButtonBorderStyle.Solid,
					BorderColour,( ( BorderEdges & Borders.BorderTop    ) > 0 ) ? 1 : 0, ButtonBorderStyle.Solid,
					BorderColour,( ( BorderEdges & Borders.BorderRight  ) > 0 ) ? 1 : 0, ButtonBorderStyle.Solid,
					BorderColour,( ( BorderEdges & Borders.BorderBottom ) > 0 ) ? 1 : 0, ButtonBorderStyle.Solid );

				graphics.Dispose();
				e.Graphics.ReleaseHdc();
			}
		}

		/// <summary>
		/// Adds a Hit Region to the currently painting canvas area
		/// </summary>
		protected void AddHitRegion( Rectangle r, HitRegion hr )
		{
			// A rectangle that was already added keeps only the last region given for it.
			if ( m_tempHitRegions.ContainsKey( r ) )
			{
				m_tempHitRegions[r] = hr;
			}
			else 
			{	
				m_tempHitRegions.Add( r, hr );
			}
		}

		/// <summary>
		/// Returns the Hit Region at the specified point
		/// </summary>
		protected HitRegion GetHitRegionAt( Point p )
		{
			return GetHitRegionAt( p.X, p.Y );
		}

		/// <summary>
		/// Returns the Hit Region at the specified x y point
		/// </summary>
		protected HitRegion GetHitRegionAt( int x, int y )
		{
			HitRegion hr = null;
			// Starting at -1 means regions with negative Z are never returned. On equal Z, the
			// first match found wins.
			int z = -1;

			if ( m_hitRegions != null )
			{
				foreach ( Rectangle r in m_hitRegions.Keys )
				{
					if ( r.Contains( x, y ) )
					{
						var hit = m_hitRegions[r];
						if ( hit.Z > z )
						{
							hr = hit;
							z = hit.Z;
						}
					}
				}
			}

			return hr;
		}

		#endregion
	}

}
