using System;
using System.Collections.Generic;
using System.Linq;

namespace Drawio.Shapes
{
	/// <summary>
	/// Инструменты для работы с фигурами электрических схем
	/// </summary>
	public static class ShapeTools
	{
		/// <summary>
		/// A null hub is ignored; temp positions go to TempCenter so a drag preview does not move
		/// the stored centre.
		/// </summary>
		private static void SetHubCenter(HubShape hub, _Point pos, bool temp)
		{			
			if (hub == null) return;
			if (temp)
				hub.TempCenter = pos;
			else
				hub.Center = pos;
		}

		//конечная точка и её номер
		private static void LastPnt(ConnShape conn, out _Point lastPnt, out int lastNum)
		{
			// Routed points (pts) take precedence over the raw points when present.
			lastPnt = new _Point(conn.pts != null ? conn.pts[conn.pts.Count - 1] : conn.points[conn.points.Count - 1]);
			lastNum = conn.pts != null ? conn.pts.Count - 1 : conn.points.Count - 1;
		}

		/*
		 Метод проверяет, является ли переданная ему точка принадлежащей
		 линии разводки, и сдвигает её вдоль линии на единицу.
		 Возвращает false, если точка линии не принадлежит.
		 */
		private static bool PrepPnt(ConnShape conn, ref _Point currentPnt, ref int currentNum)
		{
			_Point chkPnt = new _Point(currentPnt);
			int chkNum = currentNum;
			bool Flag = false;
			List<_Point> chkList = conn.pts ?? conn.points;

			//проверяем последнюю точку
			for (int i = currentNum; i > 0; i--)
			{
				//слева направо
				if ((chkList[i].x <= chkPnt.x) && (chkPnt.x < chkList[i - 1].x) && (chkList[i].y == chkPnt.y))
				{
					if (chkList[i].x == chkPnt.x)
						chkNum = i;
					chkPnt.x++;
					Flag = true;
					break;
				}
				//справа налево
				if ((chkList[i].x >= chkPnt.x) && (chkPnt.x > chkList[i - 1].x) && (chkList[i].y == chkPnt.y))
				{
					if (chkList[i].x == chkPnt.x)
						chkNum = i;
					chkPnt.x--;
					Flag = true;
					break;
				}
				//сверху вниз
				if ((chkList[i].y <= chkPnt.y) && (chkPnt.y < chkList[i - 1].y) && (chkList[i].x == chkPnt.x))
				{
					if (chkList[i].y == chkPnt.y)
						chkNum = i;
					chkPnt.y++;
					Flag = true;
					break;
				}
				//снизу вверх
				if ((chkList[i].y >= chkPnt.y) && (chkPnt.y > chkList[i - 1].y) && (chkList[i].x == chkPnt.x))
				{
					if (chkList[i].y == chkPnt.y)
						chkNum = i;
					chkPnt.y--;
					Flag = true;
					break;
				}
			}

			currentPnt = chkPnt;
			currentNum = chkNum;
			return Flag;
		}

		//проверяет, является ли точка принадлежащей линии разводки
		private static bool BelongPnt(_Point currentPnt, ConnShape conn)
		{
			bool Flag = false;
			List<_Point> chkList = conn.pts ?? conn.points;

			//проверяем все точки по порядку
			for (int i = 1; i < chkList.Count; i++)
			{
				//слева направо
				if ((chkList[i].x < currentPnt.x) && (currentPnt.x <= chkList[i - 1].x) && (chkList[i - 1].y == currentPnt.y))
				{
					Flag = true;
					break;
				}
				//справа налево
				if ((chkList[i].x > currentPnt.x) && (currentPnt.x >= chkList[i - 1].x) && (chkList[i - 1].y == currentPnt.y))
				{
					Flag = true;
					break;
				}
				//сверху вниз
				if ((chkList[i].y < currentPnt.y) && (currentPnt.y <= chkList[i - 1].y) && (chkList[i - 1].x == currentPnt.x))
				{
					Flag = true;
					break;
				}
				//снизу вверх
				if ((chkList[i].y > currentPnt.y) && (currentPnt.y >= chkList[i - 1].y) && (chkList[i - 1].x == currentPnt.x))
				{
					Flag = true;
					break;
				}
			}
			return Flag;
		}

		//определяет расстояние от конца линии разводки до той точки, которую мы ей передаём
		private static double GetDistance(_Point chkPnt, ConnShape conn)
		{
			List<_Point> chkList = conn.pts ?? conn.points;
			double Distance = 0;

			for (int i = chkList.Count - 1; i > 0; i--)
			{
				//слева направо
				if (chkList[i].x < chkList[i - 1].x)
				{
					if (chkList[i].y != chkPnt.y)
					{
						Distance += chkList[i - 1].x - chkList[i].x;
					}
					else
					{
						Distance += chkPnt.x - chkList[i].x;
						break;
					}
				}

				//справа налево
				if (chkList[i].x > chkList[i - 1].x)
				{
					if (chkList[i].y != chkPnt.y)
					{
						Distance += chkList[i].x - chkList[i - 1].x;
					}
					else
					{
						Distance += chkList[i].x - chkPnt.x;
						break;
					}
				}

				//сверху вниз
				if (chkList[i].y < chkList[i - 1].y)
				{
					if (chkList[i].x != chkPnt.x)
					{
						Distance += chkList[i - 1].y - chkList[i].y;
					}
					else
					{
						Distance += chkPnt.y - chkList[i].y;
						break;
					}
				}

				//снизу вверх
				if (chkList[i].y > chkList[i - 1].y)
				{
					if (chkList[i].x != chkPnt.x)
					{
						Distance += chkList[i].y - chkList[i - 1].y;
					}
					else
					{
						Distance += chkList[i].y - chkPnt.y;
						break;
					}
				}
			}

			return Distance;
		}

		/// <summary>
		/// For each wire after the first, its hub goes to the point nearest its end where it starts
		/// sharing a route with an earlier wire.
		/// </summary>
		public static void SetHubsPositions(JackShape src, bool temp = false)
		{
			if (src == null) throw new ArgumentNullException(nameof(src));
			
			var list = src.conns;

			//если всего 1 линия выходит из коннектора, нам тут делать нечего и нужно выходить
			if (list == null || list.Count < 2) return;
			ConnShape connConnection, connP;
			bool Flag;
			List<_Point> pntList = new List<_Point>();

			//идём с проверяемого вектора сначала
			for (int i1 = 1; i1 < list.Count; i1++)
			{
				connConnection = list[i1];
				pntList.Clear();

				//идём по векторам, с которыми соединён проверяемый сначала
				for (int i2 = 0; i2 <= i1 - 1; i2++)
				{
					connP = list[i2];

					_Point currentPnt;
					int currentNum;
					LastPnt(connConnection, out currentPnt, out currentNum);

					Flag = false;

					_Point chkPnt = new _Point(currentPnt);

					// Walks the wire unit by unit from its end, keeping the first point of each
					// shared stretch; leaving the overlap allows a later one to replace it.
					do
					{
						if (!Flag)
						{
							//проверяем точку на принадлежность линии разводки соединённого вектора
							if (BelongPnt(currentPnt, connP))
							{
								chkPnt = new _Point(currentPnt);
								Flag = true;
							}
						}
						else
						{
							//ищем границу пересекающейся области
							if (!BelongPnt(currentPnt, connP))
								Flag = false;
						}
					}
					while (PrepPnt(connConnection, ref currentPnt, ref currentNum));

					if (Flag)
						pntList.Add(chkPnt);
				}

				//когда определились все соединения проверяемого вектора, проверяем, были ли найдены общие точки
				if (pntList.Count > 0)
				{
					//если есть множество точек, ищем наименьшую от конца линии проверяемого вектора
					double Distance = GetDistance(pntList[0], connConnection);
					int num = 0;
					for (int i = 1; i < pntList.Count; i++)
					{
						double Compare = GetDistance(pntList[i], connConnection);
						if (Compare < Distance)
						{
							Distance = Compare;
							num = i;
						}
					}
					SetHubCenter(connConnection.Hub, pntList[num], temp);
				}
			}
		}
	}
}
