/*
 * Translates between the lowercase object-type keys used in gamification JSON and the
 * GameObjectType enum, and offers a few checks on the raw keys. Matching is exact and
 * case-sensitive, so "Order" is not recognised.
 */
namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData
{
	internal class GameObjectTypeConverter
	{
		private const string OrderValue = "order";
		private const string MonitoringValue = "monitoring";
		private const string TripValue = "trip";
		private const string AppointmentValue = "appointment";
		private const string DistributionValue = "distribution";
		private const string OutOfStockValue = "outofstock";
		private const string TaskValue = "task";
		private const string FormValue = "form";

		internal static GameObjectType? StringToGameObjectType(string value)
		{
			// "outofstock" and "distribution" both map to Monitorings, so the enum alone cannot
			// tell them apart; callers that need the difference check the raw key with
			// IsOutOfStock or IsDistribtion. Null or any unknown key yields null.
			switch (value)
			{
				case AppointmentValue:
					return GameObjectType.Appointment;
				case OrderValue:
					return GameObjectType.Orders;
				case TripValue:
					return GameObjectType.Trip;
				case MonitoringValue:
				case OutOfStockValue:
				case DistributionValue:
					return GameObjectType.Monitorings;
				case TaskValue:
					return GameObjectType.Task;
				case FormValue:
					return GameObjectType.Forms;
				default:
					return null;
			}
		}

		internal static string GameObjectTypeToString(GameObjectType? gameObjectType)
		{
			// Null and any enum value not listed below give string.Empty; Monitorings always comes
			// back as "monitoring".
			if (gameObjectType != null)
			{
				switch (gameObjectType)
				{
					case GameObjectType.Orders:
						return OrderValue;
					case GameObjectType.Appointment:
						return AppointmentValue;
					case GameObjectType.Trip:
						return TripValue;
					case GameObjectType.Monitorings:
						return MonitoringValue;
					case GameObjectType.Task:
						return TaskValue;
					case GameObjectType.Forms:
						return FormValue;
				}
			}
			return string.Empty;
		}

		internal static bool IsGameHigherValueBetterForForObjectType(string value)
		{
			// Only the out-of-stock key returns false; every other string, null and unknown keys
			// included, counts as higher-is-better.
			return value != OutOfStockValue;
		}

		internal static bool IsOutOfStock(string gameObjectType)
		{
			return OutOfStockValue.Equals(gameObjectType); 
		}

		internal static bool IsDistribtion(string gameObjectType)
		{
			return DistributionValue.Equals(gameObjectType); 
		}
	}
}
