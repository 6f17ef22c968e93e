/*
 * An ordered route of logistics clients from a start node to a target. It is built from explicit
 * nodes or by extending an existing route by one node, and To returns its target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

public class LogisticsPath : List<ILogisticsClient> {
	[ NotNull ] ILogisticsClient pathoutput;

	public LogisticsPath( [ NotNull ] params ILogisticsClient[] nodes) {
		if (nodes == null) {
			throw new ArgumentNullException("nodes");
		}
		
		AddRange(nodes);
	}

	/// <summary>
	/// : copies the non-null nodes of firstpath and appends newnode
	/// </summary>
	public LogisticsPath( [ NotNull ] LogisticsPath firstpath, [ NotNull ] ILogisticsClient newnode) {
		if (firstpath == null) {
			throw new ArgumentNullException("firstpath");
		}

		if (newnode == null) {
			throw new ArgumentNullException("newnode");
		}

		if (newnode == null) {
			throw new NullReferenceException("newnode");
		}
		
		// Null nodes of the source are dropped, so the result can be shorter than firstpath plus
		// one.
		foreach (var e in firstpath.Where(it => it != null)) {
			Add(e);	
		}

		Add(newnode);
	}
	
	public override string ToString() {
		return this.Select(e=>e==null?null:e.ToString()).Cat(",");
	}
}

public static class LogisticsPathExt {
	/// <summary>
	/// : the target node (last node of the path)
	/// </summary>
	[ NotNull ] public static ILogisticsClient To([ NotNull ] this LogisticsPath lp) {
		if (lp == null) {
			throw new ArgumentNullException("lp");
		}

		// Last throws on an empty path, so callers need at least one node.
		var to = lp.Last();

		if (to == null) {
			throw new ArgumentNullException("to");
		}

		return to;
	}
}
