namespace CalvoMex.BarcodeInput.Scanner
{
   using System;
   using System.Collections.Generic;
   using System.Linq;

   /// <summary>
   ///    Provides services for extending the Enum type.
   /// </summary>
   internal static class EnumExtensions
   {
      #region Methods
      public static ScannerCommand ToScannerCommandEnum(this int scannerCommandValue)
      {
         return scannerCommandValue.ToEnum<int, ScannerCommand>();
      }

      public static int ToValue(this ScannerCommand scannerCommand)
      {
         return scannerCommand.ToValue<ScannerCommand, int>();
      }

      public static ScannerStatus ToStatusEnum(this int statusValue)
      {
         return statusValue.ToEnum<int, ScannerStatus>();
      }

      public static int ToValue(this ScannerStatus status)
      {
         return status.ToValue<ScannerStatus, int>();
      }

      public static Application ToApplicationEnum(this int applicationValue)
      {
         return applicationValue.ToEnum<int, Application>();
      }

      public static int ToValue(this Application application)
      {
         return application.ToValue<Application, int>();
      }

      public static IEnumerable<TEnum> GetFlags<TEnum>(this Enum value) where TEnum : struct, IComparable, IFormattable, IConvertible
      {
         return Enum.GetValues(value.GetType()).OfType<Enum>().Where(value.HasFlag).Cast<TEnum>();
      }
      #endregion // Methods

      #region Helper Methods

      /// <summary>
      /// Converts the value of an <see cref="Enum" /> type to another <see cref="Enum" /> type.
      /// </summary>
      /// <typeparam name="TEnum">A representation of an <see cref="Enum" />.</typeparam>
      /// <typeparam name="TValue">An alternate representation of an <see cref="Enum" />... typically an Int.</typeparam>
      private static TEnum ToEnum<TValue, TEnum>(this TValue value)
         where TValue : struct, IComparable, IFormattable, IConvertible, IComparable<TValue>, IEquatable<TValue>
         where TEnum : struct, IComparable, IFormattable, IConvertible
      {
         return (TEnum)(object)value;
      }

      /// <summary>
      /// Converts the value of one <see cref="Enum" /> type to another <see cref="Enum" /> type.
      /// </summary>
      /// <typeparam name="TEnum">A representation of an <see cref="Enum" />.</typeparam>
      /// <typeparam name="TValue">An alternate representation of an <see cref="Enum" />... typically an Int.</typeparam>
      private static TValue ToValue<TEnum, TValue>(this TEnum enumValue)
         where TEnum : struct, IComparable, IFormattable, IConvertible
         where TValue : struct, IComparable, IFormattable, IConvertible, IComparable<TValue>, IEquatable<TValue>
      {
         return (TValue)(object)enumValue;
      }

      #endregion // Helper Methods
   }
}
