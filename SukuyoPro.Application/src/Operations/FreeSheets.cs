using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Intelligence;

namespace SukuyoPro.Application.Operations;
