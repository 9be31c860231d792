using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Util
{
    /// <summary>
    /// Shared helpers. Angles are in degrees, positive turning +Z toward +X about the Y axis.
    /// </summary>
    public static class Utilities
    {
        private static readonly Random _random = new Random();

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// A number from 0 up to but not including max.
        /// </summary>
        public static int GenerateRandomNumber(int max)
        {
            lock (_random)
                return _random.Next(max);
        }

        /// <summary>
        /// Signed angle on the XZ plane that turns from onto to.
        /// </summary>
        public static float AngleBetween(Vector3D from, Vector3D to)
        {
            return (float)(Math.Atan2(from.Z * to.X - from.X * to.Z, from.X * to.X + from.Z * to.Z) * 180.0 / Math.PI);
        }

        public static Vector3D RotateVectorXZ(Vector3D vector, float angle)
        {
            double rad = angle * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad);
            float sin = (float)Math.Sin(rad);
            return new Vector3D(vector.X * cos + vector.Z * sin, vector.Y, vector.Z * cos - vector.X * sin);
        }

        public static object DeserializeClass(Type type, string json)
        {
            return JsonConvert.DeserializeObject(json, type);
        }

        public static object DeserializeClass(string typeName, string json)
        {
            return DeserializeClass(Type.GetType(typeName, true), json);
        }

        public static bool IsValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// 4 to 20 letters, digits or underscores.
        /// </summary>
        public static bool IsValidUsername(string username)
        {
            return username != null && Regex.IsMatch(username, @"^[A-Za-z0-9_]{4,20}$");
        }
    }
}
