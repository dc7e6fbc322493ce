// Stand-in for EnhancedScroller (EnhancedUI.EnhancedScroller): ReloadData builds one cell view for every row the
// delegate gives, at once, under the scroller's content; positions are kept from the delegate's cell sizes. Setting
// the Delegate reloads the data at the scroller's next Update, unless ReloadData runs first.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	public interface IEnhancedScrollerDelegate
	{
		int GetNumberOfCells(EnhancedScroller scroller);
		float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
		EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
	}

	public class EnhancedScrollerCellView : MonoBehaviour
	{
		public int dataIndex;
		public int cellIndex;
		public bool active;

		public virtual void RefreshCellView() { }
	}

	public class EnhancedScroller : MonoBehaviour
	{
		public enum TweenType { immediate }

		readonly List<EnhancedScrollerCellView> cells = new List<EnhancedScrollerCellView>();
		readonly List<float> cellOffsets = new List<float>();
		float contentSize;
		float scrollPosition;
		Transform content;

		IEnhancedScrollerDelegate scrollerDelegate;
		bool reloadPending;

		public IEnhancedScrollerDelegate Delegate
		{
			get { return scrollerDelegate; }
			set { scrollerDelegate = value; reloadPending = true; }
		}

		public Vector2 Velocity { get; set; }

		public float ScrollPosition
		{
			get { return scrollPosition; }
			set { scrollPosition = Mathf.Clamp(value, 0f, Mathf.Max(0f, contentSize - ViewportSize)); }
		}

		float ViewportSize => transform is RectTransform r ? r.rect.height : 0f;

		// The object the cell views are built under.
		Transform Content
		{
			get
			{
				if (content == null)
				{
					content = new GameObject("Container", typeof(RectTransform)).transform;
					content.SetParent(transform, false);
				}
				return content;
			}
		}

		void Update()
		{
			if (reloadPending) ReloadData();
		}

		public void ReloadData()
		{
			reloadPending = false;
			foreach (EnhancedScrollerCellView old in cells)
			{
				if (!old) continue;
				old.active = false;
				old.gameObject.SetActive(false);
				Destroy(old.gameObject);
			}
			cells.Clear();
			cellOffsets.Clear();
			contentSize = 0f;
			if (Delegate == null) return;
			int count = Delegate.GetNumberOfCells(this);
			for (int i = 0; i < count; i++)
			{
				cellOffsets.Add(contentSize);
				contentSize += Delegate.GetCellViewSize(this, i);
				EnhancedScrollerCellView cell = Delegate.GetCellView(this, i, i);
				if (cell == null) continue;
				cell.dataIndex = i;
				cell.cellIndex = i;
				cell.active = true;
				cells.Add(cell);
			}
			ScrollPosition = scrollPosition;
		}

		// A new cell view made from the prefab, under the scroller's content.
		public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
		{
			EnhancedScrollerCellView cell = Instantiate(cellPrefab, Content);
			cell.gameObject.SetActive(true);
			return cell;
		}

		// Scrolls so that the cell of that row sits at the given fraction of the viewport.
		public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true, TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null)
		{
			if (cellOffsets.Count > 0)
			{
				int index = Mathf.Clamp(dataIndex, 0, cellOffsets.Count - 1);
				float start = dataIndex >= cellOffsets.Count ? contentSize : cellOffsets[index];
				float size = dataIndex >= cellOffsets.Count ? 0f : (index + 1 < cellOffsets.Count ? cellOffsets[index + 1] : contentSize) - start;
				ScrollPosition = start + cellOffset * size - scrollerOffset * ViewportSize;
			}
			Velocity = Vector2.zero;
			jumpComplete?.Invoke();
		}
	}
}
