/*
 * The operation files import SukuyoPro.Core.Intelligence; it holds no type yet, so it is declared
 * here for those imports.
 */
namespace SukuyoPro.Core.Intelligence;
