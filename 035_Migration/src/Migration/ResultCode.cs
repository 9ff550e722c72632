/*
 * Gives names to the integer codes those steps report, and each member's value equals the number
 * in its name. A code can therefore move between int and this enum with a plain cast. An int with
 * no listed member still casts without error; it just has no name.
 */
namespace Migration
{
    /// <summary>
    /// Result codes reported by the settings export and apply steps.
    /// </summary>
    public enum ResultCode : int
    {
        /// <summary>
        /// Every value is set explicitly, so the order of members means nothing and moving one
        /// leaves its number unchanged. The set has gaps: nothing is declared from 2401 to 2405,
        /// nor 2420, 2438 or 2458.
        /// </summary>
        Code2400 = 2400,
        Code2406 = 2406,
        Code2407 = 2407,
        Code2408 = 2408,
        Code2409 = 2409,
        Code2410 = 2410,
        Code2413 = 2413,
        Code2414 = 2414,
        Code2415 = 2415,
        Code2416 = 2416,
        Code2417 = 2417,
        Code2418 = 2418,
        Code2419 = 2419,
        Code2421 = 2421,
        Code2422 = 2422,
        Code2423 = 2423,
        Code2424 = 2424,
        Code2425 = 2425,
        Code2426 = 2426,
        Code2427 = 2427,
        Code2433 = 2433,
        Code2434 = 2434,
        Code2435 = 2435,
        /// <summary>
        /// This member is listed after 2435 but still equals 2428, so comparisons and sorting
        /// follow the number, not the position in the list.
        /// </summary>
        Code2428 = 2428,
        Code2436 = 2436,
        Code2437 = 2437,
        Code2454 = 2454,
        Code2439 = 2439,
        Code2440 = 2440,
        Code2429 = 2429,
        Code2441 = 2441,
        Code2442 = 2442,
        Code2443 = 2443,
        Code2430 = 2430,
        Code2444 = 2444,
        Code2445 = 2445,
        Code2431 = 2431,
        Code2446 = 2446,
        Code2432 = 2432,
        Code2447 = 2447,
        Code2448 = 2448,
        Code2449 = 2449,
        Code2450 = 2450,
        Code2451 = 2451,
        Code2452 = 2452,
        Code2459 = 2459,
        Code2411 = 2411,
        Code2453 = 2453,
        Code2412 = 2412,
        Code2455 = 2455,
        Code2456 = 2456,
        Code2457 = 2457,
    }
}
