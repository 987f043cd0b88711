/*
 * Stores 2D shapes, each with a tag, in a binary space partition tree. Leaves hold lists of key
 * and tag pairs, and inner nodes hold only a split line on one axis. Insert walks down by the
 * shape's bounding box and appends the pair at every leaf the box reaches. Once a leaf holds more
 * than six entries, it scores candidate lines at each box edge and, if one is good enough, turns
 * into an inner node and reinserts its entries. IntersectAny, IntersectAll, Sample and Remove
 * follow the same routing, so a shape that straddles a line is stored, found and removed in both
 * subtrees.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using Velletra.Base.Collections;

namespace Velletra.Base.Math
{
    /// <summary>
    /// A node is a leaf while LChild is null. LChild and GChild are created together, so only
    /// LChild is tested. On a leaf, IsXAxisSplit picks the axis that the next split attempt scores.
    /// </summary>
    public class BSP2DNode<T,V> where T : Velletra.Base.Math.IGeometricObject2D<T> where V : class {
		public float SplitAt;
		public bool IsXAxisSplit;
		/// <summary>
		/// LChild takes coordinates at or below SplitAt and GChild those above it.
		/// </summary>
		public Velletra.Base.Math.BSP2DNode<T, V> LChild, GChild;
		/// <summary>
		/// Null until the first insert into this node and again after it splits, so inner nodes
		/// carry no entries.
		/// </summary>
		public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T, V>> Objects;
					
		/// <summary>
		/// Returns the tag of the first stored shape whose Intersects accepts geo, or null when
		/// none does. It searches the lesser child before the greater one. The bounds box only
		/// prunes branches; the final test uses geo itself.
		/// </summary>
		public V IntersectAny(T geo, Velletra.Base.Math.RegionBox bounds) {
			V ret;
			if(this.LChild != null) {
				if(this.IsXAxisSplit){
					// The comparisons are strict, so a query box that only touches SplitAt skips
					// that side; a box of no width on SplitAt goes to the lesser side. Insert routes
					// shapes the same way.
					if(bounds.min.x < this.SplitAt || bounds.max.x <= this.SplitAt)
						if((ret = this.LChild.IntersectAny(geo, bounds)) != null) return ret;
					if(bounds.max.x > this.SplitAt) 
						if((ret = this.GChild.IntersectAny(geo, bounds)) != null) return ret;
				}
				else{
					if(bounds.min.y < this.SplitAt || bounds.max.y <= this.SplitAt) 
						if((ret = this.LChild.IntersectAny(geo, bounds)) != null) return ret;
					if(bounds.max.y > this.SplitAt) 
						if((ret = this.GChild.IntersectAny(geo, bounds)) != null) return ret;
				}
			}
			// Inner nodes reach this line with Objects null, so only leaves test entries.
			if(this.Objects == null) return null;
			foreach(System.Collections.Generic.KeyValuePair<T, V> o in this.Objects)
				if(o.Key.Intersects(geo)) return o.Value;
			return null;
		}
		/// <summary>
		/// Yields matching tags lazily. A shape that straddles a split line is kept in both
		/// subtrees, so its tag can be yielded once for each leaf that holds it.
		/// </summary>
		public System.Collections.Generic.IEnumerable<V> IntersectAll(T geo, Velletra.Base.Math.RegionBox bounds) {
			if(this.LChild != null) {
				if(this.IsXAxisSplit){
					if(bounds.min.x < this.SplitAt || bounds.max.x <= this.SplitAt)
						foreach(V o in this.LChild.IntersectAll(geo, bounds))
							yield return o;
					if(bounds.max.x > this.SplitAt) 
						foreach(V o in this.GChild.IntersectAll(geo, bounds))
							yield return o;
				}
				else{
					if(bounds.min.y < this.SplitAt || bounds.max.y <= this.SplitAt) 
						foreach(V o in this.LChild.IntersectAll(geo, bounds))
							yield return o;
					if(bounds.max.y > this.SplitAt) 
						foreach(V o in this.GChild.IntersectAll(geo, bounds))
							yield return o;
				}
			}
			if(this.Objects == null) yield break;
			foreach(System.Collections.Generic.KeyValuePair<T, V> o in this.Objects)
				if(o.Key.Intersects(geo)) yield return o.Value;
			yield break;
		}
		/// <summary>
		/// Finds the first stored shape that contains the point and returns its key and tag. Unlike
		/// the box queries, these tests are inclusive on both sides, so a point exactly on SplitAt
		/// tries the lesser child and then the greater one.
		/// </summary>
		public bool Sample(Velletra.Base.Math.Float2 at, out T key, out V tag) {
			if(this.LChild != null){
				if(this.IsXAxisSplit){//split on x axis
					if(at.x <= this.SplitAt)
						if(this.LChild.Sample(at, out key, out tag)) return true;
					if(at.x >= this.SplitAt)
						if(this.GChild.Sample(at, out key, out tag)) return true;
				}
				else{//split on y axis
					if(at.y <= this.SplitAt)
						if(this.LChild.Sample(at, out key, out tag)) return true;
					if(at.y >= this.SplitAt)
						if(this.GChild.Sample(at, out key, out tag)) return true;
				}
			}
			// Out parameters must be assigned before this method returns, so they are reset here
			// after both children have failed.
			key = default(T);
			tag = null;
			if(this.Objects == null) return false;
			foreach(System.Collections.Generic.KeyValuePair<T, V> o in this.Objects) {
				if(o.Key.Intersects(at)){
					key = o.Key;
					tag = o.Value;
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Routes the box the same way the queries do, but tries the greater child first. A box
		/// that crosses SplitAt lands in both children.
		/// </summary>
		public void Insert(T geo, V tag, Velletra.Base.Math.RegionBox bounds) {
			if(this.LChild != null){
				if(this.IsXAxisSplit){
					if(bounds.max.x > this.SplitAt) this.GChild.Insert(geo, tag, bounds);
					if(bounds.min.x < this.SplitAt || bounds.max.x <= this.SplitAt) this.LChild.Insert(geo, tag, bounds);
				}
				else{
					if(bounds.max.y > this.SplitAt) this.GChild.Insert(geo, tag, bounds);
					if(bounds.min.y < this.SplitAt || bounds.max.y <= this.SplitAt) this.LChild.Insert(geo, tag, bounds);
				}
				// Inner nodes stop here; only leaves keep entries.
				return;
			}
			if(this.Objects == null) this.Objects = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T, V>>();
			this.Objects.Add(new System.Collections.Generic.KeyValuePair<T, V>(geo, tag));

			// A split is attempted on every insert once a leaf has more than six entries, that is,
			// from the seventh entry on.
			if(this.Objects.Count > 6){
				System.Collections.Generic.List<Velletra.Base.Math.RegionBox> objRegions = this.Objects
					.Select((t)=>t.Key.GetBounds())
					.ToList();
				// Each box gives two candidate lines on the current axis: for box k, its min edge
				// sits at index 2k and its max edge at index 2k+1.
				System.Collections.Generic.List<float> splitHisto = new System.Collections.Generic.List<float>();
				foreach(Velletra.Base.Math.RegionBox a in objRegions){
					splitHisto.Add(this.CalculateSplitScoreFor(a.min, objRegions));
					splitHisto.Add(this.CalculateSplitScoreFor(a.max, objRegions));
				}
				
				int split = splitHisto.FindBestIndex((v)=>v);
				// A score below 2 means one side would be empty or each side would hold just one
				// box. The leaf then stays a leaf and flips its axis, so the next insert into it
				// scores the other axis.
				if(split == -1 || splitHisto[split] < 2){
					//no split worked
					this.IsXAxisSplit = !this.IsXAxisSplit;
					return;
				}
				//shift to element and split in half
				if(split % 2 == 0 && this.IsXAxisSplit) this.SplitAt = objRegions[split/2].min.x;
				else if(split % 2 == 0 && !this.IsXAxisSplit) this.SplitAt = objRegions[split/2].min.y;
				else if(split % 2 != 0 && this.IsXAxisSplit) this.SplitAt = objRegions[split/2].max.x;
				else this.SplitAt = objRegions[split/2].max.y;
					
				//create child nodes
				this.LChild = new Velletra.Base.Math.BSP2DNode<T, V>();
				// The children use the other axis, so each level splits the opposite way from its
				// parent.
				this.LChild.IsXAxisSplit = !this.IsXAxisSplit;
				this.GChild = new Velletra.Base.Math.BSP2DNode<T, V>();
				this.GChild.IsXAxisSplit = !this.IsXAxisSplit;

				//reinsert objs
				List<KeyValuePair<T, V>> objs = this.Objects;
				// Objects is cleared before reinserting so that this node routes entries by
				// SplitAt instead of appending them to itself. Children may split again during the
				// loop.
				this.Objects = null;
				foreach(System.Collections.Generic.KeyValuePair<T, V> o in objs) {
					// Entries are rerouted by their own GetBounds, not by the bounds the caller
					// passed when first inserting them.
					this.Insert(o.Key, o.Value, o.Key.GetBounds());
				}
			}
		}
		/// <summary>
		/// Multiplies the count of boxes wholly at or below the line by the count wholly at or
		/// above it; a box crossing the line counts for neither, and a box of no width on the line
		/// counts as below, where Insert puts it. A 3 and 3 split scores 9 and a 2 and 4 split
		/// scores 8, so balanced lines win.
		/// </summary>
		float CalculateSplitScoreFor(Velletra.Base.Math.Float2 at, System.Collections.Generic.List<Velletra.Base.Math.RegionBox> objRegions){
			if(this.IsXAxisSplit){
				float split = at.x;
				float greater = 0;
				float lesser = 0;
				foreach(Velletra.Base.Math.RegionBox o in objRegions){
					if(o.max.x <= split) lesser++;
					if(o.min.x >= split && o.max.x > split) greater++;
				}
				return lesser * greater;
			}
			else{
				float split = at.y;
				float greater = 0;
				float lesser = 0;
				foreach(Velletra.Base.Math.RegionBox o in objRegions){
					if(o.max.y <= split) lesser++;
					if(o.min.y >= split && o.max.y > split) greater++;
				}
				return lesser * greater;
			}
		}
		/// <summary>
		/// Uses the Insert routing to reach every leaf that may hold the entry. In each leaf it
		/// drops the first pair whose tag is the same reference as tag; geo is not compared. Nodes
		/// never merge back after removals.
		/// </summary>
		public void Remove(T geo, V tag, Velletra.Base.Math.RegionBox bounds) {
			if(this.LChild != null) {
				if(this.IsXAxisSplit){
					if(bounds.max.x > this.SplitAt) this.GChild.Remove(geo, tag, bounds);
					if(bounds.min.x < this.SplitAt || bounds.max.x <= this.SplitAt) this.LChild.Remove(geo, tag, bounds);
				}
				else{
					if(bounds.max.y > this.SplitAt) this.GChild.Remove(geo, tag, bounds);
					if(bounds.min.y < this.SplitAt || bounds.max.y <= this.SplitAt) this.LChild.Remove(geo, tag, bounds);
				}
				return;
			}
			if(this.Objects == null) return;
			foreach(System.Collections.Generic.KeyValuePair<T, V> o in this.Objects) {
				if(object.ReferenceEquals(o.Value, tag)) {
					// Returning straight after Remove stops the foreach from going on over a list
					// that has just been changed.
					this.Objects.Remove(o);
					return;
				}
			}
		}
	}
}
