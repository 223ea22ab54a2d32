/*
 * Persists a single MyCompany as indented JSON in company.json beside the executable. Save
 * overwrites the whole file. Load returns a new empty MyCompany when the file is missing or
 * deserializes to null.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.UI.Helper
{
    public static class CompanyStorageService
    {
        private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "company.json");

        public static void Save(MyCompany company)
        {
            string json = JsonConvert.SerializeObject(company, Formatting.Indented);
            File.WriteAllText(FilePath, json);
        }

        public static MyCompany Load()
        {
            if (!File.Exists(FilePath))
                return new MyCompany();

            string json = File.ReadAllText(FilePath);
            return JsonConvert.DeserializeObject<MyCompany>(json) ?? new MyCompany();
        }
    }
}
