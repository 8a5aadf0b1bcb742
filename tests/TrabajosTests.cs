/*
 * Calls each KNmRreva operation once against a freshly seeded database and checks what comes back.
 * In a packet, item 0 is the row of column names, so Length is one more than the row count and
 * Prueba.Fila(p, n) gives row n counted from 1. xUnit builds a new instance for each test, so the
 * field initializer gives every test its own server and database, and tests that change rows don't
 * affect one another.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRrevaBD.Tests
{
    public class TrabajosTests
    {
        private readonly KNmRreva cliente = Prueba.Cliente();
        private object propietario;

        /// <summary>
        /// The seeded table has three rows, so with the header this is 4 until a test changes it.
        /// </summary>
        private object[] Empleados()
        {
            object parametros = DBNull.Value;
            return (object[])cliente.AS_GetRecords("EMPLEADOS", -1, out _, 0, null, ref parametros, ref propietario);
        }

        [Fact]
        public void FechaDelServidor()
        {
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void NombresDeLosProveedores()
        {
            Assert.Equal("EMPLEADOS,EMPRESAS,PROGRAMAS,RMT,SALIDAS,SENTENCIAS,USUARIOS", cliente.AS_GetProviderNames());
        }

        [Fact]
        public void RegistrosConLimiteYParamsDBNull()
        {
            object parametros = DBNull.Value;

            // Count 2 keeps the header and the first two rows; SQLite integers come back as long,
            // hence 2L.
            object[] paquete = (object[])cliente.AS_GetRecords("EMPLEADOS", 2, out int registros, 0, null, ref parametros, ref propietario);

            Assert.Equal(2, registros);
            Assert.Equal(new object[] { "COD_EMPL", "NOM_EMPL", "COD_EMPR" }, paquete[0]);
            Assert.Equal(new object[] { 2L, "Luis Pérez", "01" }, paquete[2]);
            Assert.Equal(new object[] { "" }, parametros);
        }

        [Fact]
        public void AplicarCambios()
        {
            object delta = new object[] { new object[] { "COD_EMPL", "NOM_EMPL", "COD_EMPR" }, new object[] { 4, "Rosa Díaz", "02" }, new object[] { 1, "Ana María Gómez", "01" } };
            object erroneo = new object[] { new object[] { "COD_EMPL", "NOM_EMPL" }, new object[] { 5, null } };

            // Key 4 is new and key 1 already exists, so one insert and one replacement leave four
            // rows; with no errors the server's null result arrives as DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("EMPLEADOS", delta, 0, out int errores, ref propietario));
            Assert.Equal(0, errores);
            object[] empleados = Empleados();
            Assert.Equal(5, empleados.Length);
            Assert.Equal("Ana María Gómez", Prueba.Fila(empleados, 1)[1]);
            Assert.Equal("Rosa Díaz", Prueba.Fila(empleados, 4)[1]);

            // The null NOM_EMPL breaks NOT NULL, and MaxErrors -1 means no limit, so the rest
            // still commits; each error is {key, message}, with the key read from the COD_EMPL
            // column.
            object[] fallos = (object[])cliente.AS_ApplyUpdates("EMPLEADOS", erroneo, -1, out errores, ref propietario);
            Assert.Equal(1, errores);
            Assert.Equal(5, Prueba.Fila(fallos, 0)[0]);
            Assert.Contains("NOT NULL", (string)Prueba.Fila(fallos, 0)[1]);
        }

        [Fact]
        public void PedidoDeDatos()
        {
            Assert.Equal(3, ((object[])cliente.AS_DataRequest("EMPLEADOS", new object[] { 1, 3 })).Length);
            Assert.Single((object[])cliente.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void ParamsDeUnProveedorTrasUnaConsulta()
        {
            object parametros = "02";

            // The scalar "02" binds as @p1, and the server keeps these Params per provider for
            // AS_GetParams.
            object[] paquete = (object[])cliente.AS_GetRecords("EMPLEADOS", -1, out int registros, 0, "SELECT * FROM EMPLEADOS WHERE COD_EMPR = @p1", ref parametros, ref propietario);

            Assert.Equal(1, registros);
            Assert.Equal("Marta Ruiz", Prueba.Fila(paquete, 1)[1]);
            Assert.Equal(new object[] { "02" }, cliente.AS_GetParams("EMPLEADOS", ref propietario));
        }

        [Fact]
        public void PedidoDeUnaFila()
        {
            object paquete = cliente.AS_RowRequest("EMPLEADOS", new object[] { 2 }, 0, ref propietario);

            Assert.Equal(new object[] { 2L, "Luis Pérez", "01" }, Prueba.Fila(paquete, 1));
        }

        [Fact]
        public void EjecutarUnComando()
        {
            object parametros = new object[] { "01" };

            cliente.AS_Execute("EMPLEADOS", "DELETE FROM EMPLEADOS WHERE COD_EMPR = @p1", ref parametros, ref propietario);

            // Two of the three seeded employees belong to company 01, so one row remains besides
            // the header.
            Assert.Equal(2, Empleados().Length);
        }

        [Fact]
        public void SentenciaGenerica()
        {
            // The SQL comes from SENTENCIAS under that name, "01" binds as @p1, and the result
            // counts the rows without the header.
            Assert.Equal(2, cliente.Generic(new object[] { "EMPLEADOS_EMPRESA", "01" }, out object datos));
            Assert.Equal(new object[] { 2L, "Luis Pérez" }, Prueba.Fila(datos, 2));
        }

        [Fact]
        public void RegistrarLaSalidaDeUnPrograma()
        {
            cliente.ActualizarSalidas("NOMINA");

            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT COD_USUA, COD_PROG FROM SALIDAS" }, out object datos, out _));
            Assert.Equal(new object[] { "ADMIN", "NOMINA" }, Prueba.Fila(datos, 1));
        }

        [Fact]
        public void RutasDeLosProgramas()
        {
            cliente.BuscarPathProgramaArreglo(new object[] { "PERSONAL", "NOMINA" }, "/p", "A", "ADMIN", out object rutas);

            // Each program's PATH_PROG is joined with the parameters, the user type and the user
            // code by single spaces.
            Assert.Equal(new object[] { @"C:\Programas\Personal.exe /p A ADMIN", @"C:\Programas\Nomina.exe /p A ADMIN" }, rutas);
        }

        [Fact]
        public void AsignarEmpresaYGenerarRMT()
        {
            // GenerarRMT faults until a company is assigned, so this call must come first.
            cliente.AsignaEmpresa(new object[] { "01" });

            // The result is the new row's rowid, 1 in a fresh table, and the items are stored
            // joined by "|".
            Assert.Equal(1, cliente.GenerarRMT(new object[] { "A", "B" }));
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT COD_EMPR, DATOS FROM RMT WHERE NUM_RMT = @p1", 1 }, out object datos, out _));
            Assert.Equal(new object[] { "01", "A|B" }, Prueba.Fila(datos, 1));
            Assert.Throws<COMException>(() => cliente.AsignaEmpresa(new object[] { "99" }));
        }

        [Fact]
        public void EjecutarSQL()
        {
            // Item 0 is the SQL and the rest bind to @p1, @p2 in order; an SQLite error gives 1
            // and its message instead of throwing.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT NOM_EMPL FROM EMPLEADOS WHERE COD_EMPL = @p1", 3 }, out object datos, out _));
            Assert.Equal(new object[] { "Marta Ruiz" }, Prueba.Fila(datos, 1));
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELEC 1" }, out _, out string error));
            Assert.Contains("syntax error", error);
        }
    }
}
