/*
 * Sorts view button names by their position in a caller-supplied order list, which is held by
 * reference.
 */
using System;
using System.Collections.Generic;

namespace EvreNor {

	public class ViewButtonReorderer : Comparer<string> {
		private List<string> _viewButtonOrder;

		public ViewButtonReorderer(List<string> viewButtonOrder) {
			if(viewButtonOrder == null) {
				throw new ArgumentNullException("viewButtonOrder");
			}
			_viewButtonOrder = viewButtonOrder;
		}

		public override int Compare(string x, string y) {
			// IndexOf returns -1 for unlisted names, so they sort before every listed name.
			return _viewButtonOrder.IndexOf(x).CompareTo(_viewButtonOrder.IndexOf(y));
		}
	}
}
