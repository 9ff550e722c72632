/*
 * Maps fixed identifier strings to ResultCode values and writes the matching error message to a
 * shared logger at info level before returning the code. Resolve recognises 21 identifiers, each
 * tied to two codes, and uses the isExport flag to pick one of them. Parse recognises six other
 * identifiers, each tied to a single code. Both methods match the id as exact text and fall back
 * to default(ResultCode) without logging when nothing matches. The logger and the type passed with
 * each write live in static fields filled once by the static constructor, so instances carry no
 * state of their own and any instance gives the same answers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace Migration
{
    /// <summary>
    /// ExcludeFromCodeCoverage makes coverage tools skip the whole class, so its many switch
    /// branches do not count against coverage figures.
    /// </summary>
    [ExcludeFromCodeCoverage()]
    public sealed class GuidResolver
    {
        #region Static Constructors

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so log and
        /// logSourceType are set before either method can reach a log call.
        /// </summary>
        static GuidResolver()
        {
            // The logger is fetched from LogManager.Instance by the name held in
            // StringHolder.Text, and every instance shares it. If this lookup throws, the runtime
            // reports a TypeInitializationException and the class cannot be used afterwards.
            log = LogManager.Instance.GetLogger(StringHolder.Text);
            // The type is kept in a static field and passed along with every log write.
            logSourceType = typeof(GuidResolver);
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Returns the code for id in the direction chosen by isExport. True takes the first code
        /// of the pair and false takes the second, and the message logged always belongs to the
        /// code returned. The two codes of a pair cannot be computed from each other: twelve pairs
        /// differ by 27, six by 26, and three follow no such step. So each new id needs both codes
        /// written out by hand.
        /// </summary>
        public ResultCode Resolve(string id, bool isExport)
        {
            // Stays at default(ResultCode) until a case matches, and is what callers get back for
            // a null, empty or unknown id.
            var result = default(ResultCode);

            // A C# string switch compares ordinally and case-sensitively, so ids are matched as
            // literal text rather than parsed as Guid values. An upper-case, braced or padded form
            // of a listed id falls through to the default. A null id matches no case instead of
            // throwing.
            switch (id)
            {
                // With isExport true this case logs and returns Code2406, and with false it logs
                // and returns Code2433. Every later case has the same shape with its own pair.
                case "47ca525a-6060-44c2-9a64-19515a3758c1":
                    // When adding or editing a case, change the code in the Errors lookup and in
                    // the assignment together in both branches. Otherwise the log names a
                    // different error from the one returned.
                    if (isExport)
                    {
                        // The text comes from the MigrationErrors.Errors table, turned into a
                        // string with ToString(). It is still written at info level, the level
                        // used by every branch of both methods.
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2406].ToString());
                        result = ResultCode.Code2406;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2433].ToString());
                        result = ResultCode.Code2433;
                    }

                    // Each case must end in break because C# forbids falling through from one
                    // non-empty case into the next; control then goes straight to the return.
                    break;
                case "217d6d87-97f9-4418-ad7b-12df0cebf1a2":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2414].ToString());
                        result = ResultCode.Code2414;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2441].ToString());
                        result = ResultCode.Code2441;
                    }

                    break;
                case "70ea8d47-595e-40f0-b66d-ddc0306fe012":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2415].ToString());
                        result = ResultCode.Code2415;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2442].ToString());
                        result = ResultCode.Code2442;
                    }

                    break;
                // This pair is 2439 and 2454, fifteen apart, so the gap of 27 seen in the
                // neighbouring cases does not apply here.
                case "45ed9f67-684t-50g0-d77b-bbd0508ee092":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2439].ToString());
                        result = ResultCode.Code2439;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2454].ToString());
                        result = ResultCode.Code2454;
                    }

                    break;
                case "8929a36e-33e9-4b1d-a5cb-dca251ede039":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2408].ToString());
                        result = ResultCode.Code2408;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2435].ToString());
                        result = ResultCode.Code2435;
                    }

                    break;
                case "5fcc69ce-bdc3-4be7-8053-66326f11c355":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2419].ToString());
                        result = ResultCode.Code2419;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2446].ToString());
                        result = ResultCode.Code2446;
                    }

                    break;
                // Here the export branch returns the higher number, 2453, and the import branch
                // the lower, 2412. In every other pair the export code is the lower one.
                case "3rdf89be-dcb7-7eb4-9302-888247g22b466":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2453].ToString());
                        result = ResultCode.Code2453;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2412].ToString());
                        result = ResultCode.Code2412;
                    }

                    break;
                // The two codes of this pair are adjacent: 2455 for export and 2456 for import.
                case "3aaf69cc-nzk7-3af5-7685-777287g98b547":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2455].ToString());
                        result = ResultCode.Code2455;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2456].ToString());
                        result = ResultCode.Code2456;
                    }

                    break;
                case "cc053712-344f-4d75-9888-39a63bc1ef07":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2407].ToString());
                        result = ResultCode.Code2407;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2434].ToString());
                        result = ResultCode.Code2434;
                    }

                    break;
                case "4e21b816-8b53-4404-bf13-35ff1cbc0ccb":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2417].ToString());
                        result = ResultCode.Code2417;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2444].ToString());
                        result = ResultCode.Code2444;
                    }

                    break;
                case "d9cd2a29-48ba-41ab-a758-d64292dc2b60":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2418].ToString());
                        result = ResultCode.Code2418;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2445].ToString());
                        result = ResultCode.Code2445;
                    }

                    break;
                case "252d67e7-d7fa-4488-b0ad-f181cddd8c1b":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2416].ToString());
                        result = ResultCode.Code2416;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2443].ToString());
                        result = ResultCode.Code2443;
                    }

                    break;
                case "b413bc99-d427-44fc-93e8-3189d1a30ec1":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2410].ToString());
                        result = ResultCode.Code2410;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2437].ToString());
                        result = ResultCode.Code2437;
                    }

                    break;
                case "d10ecdfe-de19-46ba-a62a-372b3db9dc7c":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2409].ToString());
                        result = ResultCode.Code2409;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2436].ToString());
                        result = ResultCode.Code2436;
                    }

                    break;
                case "e261db45-44d6-4aad-9f13-cbfb6df15363":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2413].ToString());
                        result = ResultCode.Code2413;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2440].ToString());
                        result = ResultCode.Code2440;
                    }

                    break;
                // This case and each one after it pair codes that differ by 26, such as 2421 and
                // 2447 here. Twelve of the fifteen earlier cases differ by 27 instead.
                case "9fbd1757-55fe-440f-ad3d-4bc61ad51385":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2421].ToString());
                        result = ResultCode.Code2421;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2447].ToString());
                        result = ResultCode.Code2447;
                    }

                    break;
                case "8gfn9238-21gh-025m-ws7r-5cd72be62486":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2426].ToString());
                        result = ResultCode.Code2426;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2452].ToString());
                        result = ResultCode.Code2452;
                    }

                    break;
                case "43bf13ed-e343-44ef-82a9-a8efa8f40e9b":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2423].ToString());
                        result = ResultCode.Code2423;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2449].ToString());
                        result = ResultCode.Code2449;
                    }

                    break;
                case "83f7b817-5b7e-411d-851b-33b4b5f1f924":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2422].ToString());
                        result = ResultCode.Code2422;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2448].ToString());
                        result = ResultCode.Code2448;
                    }

                    break;
                case "6c931d7e-ff11-4f78-9d32-fd5128540ea2":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2424].ToString());
                        result = ResultCode.Code2424;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2450].ToString());
                        result = ResultCode.Code2450;
                    }

                    break;
                case "9c786475-3b49-4c53-9ffd-0d305b219c6f":
                    if (isExport)
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2425].ToString());
                        result = ResultCode.Code2425;
                    }
                    else
                    {
                        log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2451].ToString());
                        result = ResultCode.Code2451;
                    }

                    break;
            }

            // Unmatched ids reach this return with result still at its default and nothing logged.
            // A caller therefore sees the default code and no message.
            return result;
        }

        /// <summary>
        /// Maps one of six ids to a single code from Code2427 to Code2432, with no direction flag,
        /// and logs that code's message before returning it. An id listed in Resolve is not
        /// recognised here and yields default(ResultCode), and the reverse holds too. The cases are
        /// not in numeric order of their codes, so scan the whole switch before giving a new id a
        /// code.
        /// </summary>
        public ResultCode Parse(string id)
        {
            // As in Resolve, default(ResultCode) is returned without logging for null, empty or
            // unlisted ids.
            var result = default(ResultCode);

            // Matching is again exact, case-sensitive string comparison, so the id must appear
            // exactly as written in a case label.
            switch (id)
            {
                // Each Parse case logs the message for its code and then stores that same code, so
                // keep both references in step when editing.
                case "07b32a18-1cbf-4c58-9e4b-d0d377b6b51d":
                    log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2427].ToString());
                    result = ResultCode.Code2427;
                    break;
                case "186e294a-1875-45ff-bf48-3e9d54a32fd2":
                    log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2429].ToString());
                    result = ResultCode.Code2429;
                    break;
                case "498be22b-fb48-4c5e-9261-8308ef583fbf":
                    log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2431].ToString());
                    result = ResultCode.Code2431;
                    break;
                case "373ac08b-effe-4e74-93c2-e30d355aa2d2":
                    log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2430].ToString());
                    result = ResultCode.Code2430;
                    break;
                case "f0d1dd55-0caf-4444-8948-0d77805f16ab":
                    log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2428].ToString());
                    result = ResultCode.Code2428;
                    break;
                case "68acf786-288c-4ec2-a4c9-cd6a2cc4bb53":
                    log.Info(logSourceType, MigrationErrors.Errors[ResultCode.Code2432].ToString());
                    result = ResultCode.Code2432;
                    break;
            }

            return result;
        }
        #endregion

        #region Static Fields

        /// <summary>
        /// Shared by both methods and all instances. It is readonly and assigned only in the static
        /// constructor, so it cannot be replaced after type initialisation.
        /// </summary>
        static readonly ILogger log;
        /// <summary>
        /// Set next to log in the static constructor and never reassigned, so every Info call in
        /// both methods passes this same value.
        /// </summary>
        static readonly Type logSourceType;

        #endregion
    }
}
