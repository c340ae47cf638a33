using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using SQLite;
using MilaTor.Models;
using MilaTor.Scripts;

namespace MilaTor.Data
{
    public class LearningCenterDBLocal
    {
        /// <summary>
        /// One connection is shared by every instance and opened on first use; the flags allow
        /// reading, writing and creating the file, with a shared cache.
        /// </summary>
        private static readonly Lazy<SQLiteAsyncConnection> lazyInitializer = new Lazy<SQLiteAsyncConnection>(() =>
        {
            return new SQLiteAsyncConnection(App.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
        });

        // Determines if InitalizeAsync has already been called.
        private static bool initalized = false;

        private AppServerService appServerService;
        private List<CourseItem> items;


        // Gets the Database connection
        private static SQLiteAsyncConnection Database
        {
            get
            {
                return lazyInitializer.Value;
            }
        }

        // Initalizes the Databases
        public LearningCenterDBLocal()
        {
            // Table setup finishes before the constructor returns, so a query issued right after
            // construction finds the tables.
            InitalizeAsync().Wait();
        }

        // Checks to see if the mapping exists already. If it doesn't then it will create the mapping for each type
        private async Task InitalizeAsync()
        {
            // The flag is static, so table setup runs once per process rather than once per
            // instance.
            if (!initalized)
            {
                // A table is created only when no mapping for that type is registered on the
                // connection yet; the type is matched by its simple class name.
                if (!Database.TableMappings.Any(m => m.MappedType.Name == typeof(LocalEnrollment).Name))
                {
                    await Database.CreateTablesAsync(CreateFlags.None, typeof(LocalEnrollment)).ConfigureAwait(false);
                }

                if (!Database.TableMappings.Any(m => m.MappedType.Name == typeof(LocalCourseValue).Name))
                {
                    await Database.CreateTablesAsync(CreateFlags.None, typeof(LocalCourseValue)).ConfigureAwait(false);
                }
                if (!Database.TableMappings.Any(m => m.MappedType.Name == typeof(CourseItem).Name))
                {
                    await Database.CreateTablesAsync(CreateFlags.None, typeof(CourseItem)).ConfigureAwait(false);
                }
                if (!Database.TableMappings.Any(m => m.MappedType.Name == typeof(LocalCourseData).Name))
                {
                    await Database.CreateTablesAsync(CreateFlags.None, typeof(LocalCourseData)).ConfigureAwait(false);
                }
                // The flag is set only after all four tables are created; if a creation throws,
                // the flag stays false and a later instance tries again.
                initalized = true;
            }
        }

        /*       CourseItem Methods         */
        public Task<List<CourseItem>> GetCourseItems()
        {
            return Database.Table<CourseItem>().ToListAsync();
        }

        public Task<CourseItem> GetCourseItemsByCourseId(string id)
        {
            return Database.Table<CourseItem>().Where(c => c.CourseId == id).FirstOrDefaultAsync();
        }

        public Task<CourseItem> GetCourseItemsByEnrollmentID(string id)
        {
            // This is a substring match, so an id that appears inside a longer registration id
            // also matches; the first row found is returned.
            return Database.Table<CourseItem>().Where(c => c.EngineRegistrationId.Contains(id)).FirstOrDefaultAsync();
        }

        public Task<int> SaveLocalCourseItemAsync(CourseItem courseItem)
        {
            // An Id of zero marks a row that was never stored, so it is inserted; any other Id
            // updates the existing row.
            if (courseItem.Id != 0)
            {
                return Database.UpdateAsync(courseItem);
            }
            return Database.InsertAsync(courseItem);
        }

        /*  LocalCourseData Methods      */
        public Task<List<LocalCourseData>> GetCourseDataAsync()
        {
            // The catch only sees errors thrown while the query is being built; errors inside the
            // query surface through the returned task.
            try
            {
                return Database.Table<LocalCourseData>().ToListAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message ?? "");
                // On such an error the caller gets a null task instead of a task holding null, so
                // awaiting it throws.
                return null;
            }

        }

        public Task<LocalCourseData> GetCourseDataByEnrollmentId(string enrollmentId)
        {
            return Database.Table<LocalCourseData>().Where(c => c.EnrollmentId == enrollmentId).FirstOrDefaultAsync();
        }

        public Task<LocalCourseData> GetCourseDataByCourseId(string courseId)
        {
            return Database.Table<LocalCourseData>().Where(c => c.CourseId == courseId).FirstOrDefaultAsync();
        }
        public Task<List<LocalCourseData>> GetCourseDataListByCourseId(string courseId)
        {
            return Database.Table<LocalCourseData>().Where(c => c.CourseId == courseId).ToListAsync();
        }

        public Task<int> SaveLocalCourseDataAsync(LocalCourseData courseData)
        {
            if (courseData.Id != 0)
            {
                return Database.UpdateAsync(courseData);
            }

            return Database.InsertAsync(courseData);
        }

        /*      Enrollment Methods           */

        public Task<List<LocalEnrollment>> GetEnrollmentsAsync()
        {
            return Database.Table<LocalEnrollment>().ToListAsync();
        }

        public Task<List<LocalEnrollment>> GetEnrollmentsForStudentAsync(String id)
        {
            return Database.Table<LocalEnrollment>().Where(e => e.StudentId == id).ToListAsync();
        }

        /* LocalCourseValue Methods  */
        public Task<List<LocalCourseValue>> GetLocalCourseValuesAsync()
        {
            return Database.Table<LocalCourseValue>().ToListAsync();
        }

        public Task<int> SaveEnrollmentAsync(LocalEnrollment enrollment)
        {
            if (enrollment.Id != 0)
            {
                return Database.UpdateAsync(enrollment);
            }
            else
            {
                return Database.InsertAsync(enrollment);
            }
        }

        public Task<int> SaveCourseValueAsync(LocalCourseValue value)
        {
            if (value.Id != 0)
            {
                return Database.UpdateAsync(value);
            }
            else
            {
                return Database.InsertAsync(value);
            }
        }

        internal Task<List<CourseItem>> GetAllCourseItems()
        {
            try
            {
                return Database.Table<CourseItem>().ToListAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error: {e.Message}");
                return null;
            }
        }

        public async Task<int> UpdateCourseItem(CourseItem courseItem)
        {
            return await Database.UpdateAsync(courseItem);
        }

        public void UpdateCourseListFromServer(List<CourseItem> serverList)
        {
            foreach (var item in serverList)
            {
                // Each lookup blocks on Result until it finishes, so calling this on the UI thread
                // stalls it for every item in the list.
                var dbItem = Database.FindWithQueryAsync<CourseItem>("select * from CourseItem where EngineRegistrationId=? and PackageName=?", item.EngineRegistrationId, item.PackageName).Result;
                // A server item is added only when no row has the same registration id and package
                // name; rows already stored are left unchanged.
                if (dbItem == null)
                {
                    // Each insert is waited for, so the rows are written when this method returns
                    // and a failed insert throws here.
                    Database.InsertAsync(item).Wait();
                }
            }
        }

        public Task<int> SaveCourseItemAsync(CourseItem item)
        {
            if (item.Id != 0)
            {
                return Database.UpdateAsync(item);
            }
            else
            {
                return Database.InsertAsync(item);
            }

        }

        public async Task<CourseItem> GetItemAsync(string packageName)
        {
            // This searches the list cached by GetItemsAsync, not the database, so it returns null
            // until that list has been loaded.
            return await Task.FromResult(items?.FirstOrDefault(s => s.PackageName == packageName));
        }

        public async Task<IEnumerable<CourseItem>> GetItemsAsync(bool forceRefresh = false)
        {
            try
            {
                // If the fetch fails, the error is only logged and the previous list, or null, is
                // returned; forceRefresh is not read.
                items = await (appServerService ??= new AppServerService()).GetCourseList();
            }
            catch (System.Exception e)
            {

                Console.WriteLine($"\tSQLite ERROR: {e.Message}");
            }
            return await Task.FromResult(items);
        }
    }
}
