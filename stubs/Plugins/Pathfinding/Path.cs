// Stand-in for the A* Pathfinding Project (Pathfinding namespace), not the real library: a path and its state.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public enum PathCompleteState
	{
		NotCalculated,
		Error,
		Complete,
		Partial
	}

	public class Path
	{
		public List<Vector3> vectorPath = new List<Vector3>();
		public int enabledTags = -1;
		public int[] tagPenalties;

		protected PathCompleteState _completeState = PathCompleteState.NotCalculated;
		protected Vector3 _startPoint;
		protected Vector3 _endPoint;

		public PathCompleteState CompleteState
		{
			get
			{
				return _completeState;
			}
		}

		internal Path(Vector3 start, Vector3 end)
		{
			_startPoint = start;
			_endPoint = end;
		}

		public bool IsDone()
		{
			return _completeState != PathCompleteState.NotCalculated;
		}

		/// <summary>
		/// This stub always ends Complete with only the start and end points. The real library
		/// searches the graph and can end in Error.
		/// </summary>
		internal void Calculate()
		{
			vectorPath.Clear();
			vectorPath.Add(_startPoint);
			vectorPath.Add(_endPoint);
			_completeState = PathCompleteState.Complete;
		}
	}
}
