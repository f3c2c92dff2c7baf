/*
 * Draws a 3D point as a small cross of three line segments, one along each world axis, for
 * debugging. The constructors and the Position setter rebuild the six segment endpoints, so the
 * cross always follows the current position. InitializeGraphics must supply the device before the
 * first Draw. Each Draw copies the endpoints into coloured vertices, rebuilds the effect and
 * vertex buffer through SetupDrawData, and then draws the three lines with the caller's camera
 * view and projection.
 */
using System.Collections.Generic;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ARKineMan.Kinematics.InverseKinematicsSystem
{
    // класс который отрисовывает точку в виде крестика из трех отрезков
    // класс для дебаггинга
    public class TestingPoint
    {
        #region Field  Region

        private Vector3               _position;
        private Color                 _color;
        private GraphicsDevice        _graphicsDevice;
        private GraphicsDeviceManager _graphicsDeviceManager;
        private BasicEffect           _basicEffect;
        private VertexBuffer          _vertexBuffer;
        private VertexDeclaration     _vertexDeclaration;
        /// <summary>
        /// Always holds six endpoints in pairs (Z axis, Y axis, X axis); Draw reads indices 0 to 5
        /// and assumes all six are present.
        /// </summary>
        private List< Vector3 >       _auxiliaryPointsForDrawing;

        #endregion

        #region Constructor Region

        /// <summary>
        /// Places the marker at the origin in yellow; like the other constructors, it creates the
        /// list before SetAuxiliaryPointsForDrawing fills it.
        /// </summary>
        public TestingPoint()
        {
            _color                     = Color.Yellow;
            _position                  = Vector3.Zero;

            _auxiliaryPointsForDrawing = new List< Vector3 >();
            SetAuxiliaryPointsForDrawing();
        }

        public TestingPoint( Vector3 position )
        {
            _position                  = position;
            _color                     = Color.Yellow;

            _auxiliaryPointsForDrawing = new List< Vector3 >();
            SetAuxiliaryPointsForDrawing();
        }

        public TestingPoint( Vector3 position, Color color )
        {
            _position                  = position;
            _color                     = color;

            _auxiliaryPointsForDrawing = new List< Vector3 >();
            SetAuxiliaryPointsForDrawing();
        }

        #endregion

        #region Public Methods Region

        public Vector3 Position
        {
            get { return _position; }
            set
            {
                _position = value;
                // при изменении позиции точка перерисовывается
                SetAuxiliaryPointsForDrawing();
            }
        }

        // MUST BE CALLED LATER !!!!!
        // device сетится прямо в плеере - вызывать метод InitializeGraphics
        // иначе отрисовка вылетит с ошибкой
        public void InitializeGraphics( GraphicsDevice graphicsDevice, GraphicsDeviceManager graphicsDeviceManager )
        {
            _graphicsDevice         = graphicsDevice;
            _graphicsDeviceManager  = graphicsDeviceManager;
        }

        public void Draw( Matrix cameraViewMatrix, Matrix cameraProjectionMatrix )
        {
            // One vertex per endpoint, all in the same colour, in the same order as the endpoint
            // list.
            var v = new VertexPositionColor[6];
            v[0].Position                          = _auxiliaryPointsForDrawing[0];
            v[0].Color                             = _color;
            v[1].Position                          = _auxiliaryPointsForDrawing[1];
            v[1].Color                             = _color;
            v[2].Position                          = _auxiliaryPointsForDrawing[2];
            v[2].Color                             = _color;
            v[3].Position                          = _auxiliaryPointsForDrawing[3];
            v[3].Color                             = _color;
            v[4].Position                          = _auxiliaryPointsForDrawing[4];
            v[4].Color                             = _color;
            v[5].Position                          = _auxiliaryPointsForDrawing[5];
            v[5].Color                             = _color;

            // Must run before the effect properties below are set, because it disposes the
            // previous effect and creates a new one.
            SetupDrawData( v );
            _basicEffect.View                      = cameraViewMatrix;
            // Multiplying by a 180° rotation about Z after the projection negates the clip-space X
            // and Y, so the cross is drawn flipped on both screen axes relative to the plain
            // camera projection.
            _basicEffect.Projection                = cameraProjectionMatrix*Matrix.CreateRotationZ( MathHelper.Pi );
            _basicEffect.World                     = Matrix.Identity;
            _basicEffect.VertexColorEnabled        = true;
            _basicEffect.Begin();

            foreach ( EffectPass pass in _basicEffect.CurrentTechnique.Passes )
            {
                pass.Begin();
                // Indices pair the vertices as (0,1), (2,3) and (4,5), which gives the Z, Y and X
                // segments.
                var iv                             = new short[] {0, 1, 2, 3, 4, 5};
                // With a line list, the primitive count of 3 means three separate segments, each
                // built from two consecutive indices.
                _graphicsDevice.DrawUserIndexedPrimitives( PrimitiveType.LineList, v, 0, v.Length, iv, 0, 3 );
                pass.End();
            }
            _basicEffect.End();
        }

        // вспомогательные точки для отрисовки трех отрезков вдоль осей
        private void SetAuxiliaryPointsForDrawing()
        {
            Vector3 currentAuxiliaryPoint          = Vector3.Zero;
            Vector3 target                         = _position;
            // Half-length of each arm, so each segment is 20 units long and centred on the point.
            int     displacement                   = 10;

            // Cleared first so that repeated calls from the Position setter replace the six
            // endpoints instead of adding more.
            _auxiliaryPointsForDrawing.Clear();

            // For example, position (5,0,0) gives the endpoints (5,0,10), (5,0,-10), (5,-10,0),
            // (5,10,0), (-5,0,0) and (15,0,0), because Backward is +Z and Forward is -Z.
            currentAuxiliaryPoint                  = target + Vector3.Backward*displacement;
            _auxiliaryPointsForDrawing.Add( currentAuxiliaryPoint );
            currentAuxiliaryPoint                  = target + Vector3.Forward*displacement;
            _auxiliaryPointsForDrawing.Add( currentAuxiliaryPoint );
            currentAuxiliaryPoint                  = target + Vector3.Down*displacement;
            _auxiliaryPointsForDrawing.Add( currentAuxiliaryPoint );
            currentAuxiliaryPoint                  = target + Vector3.Up*displacement;
            _auxiliaryPointsForDrawing.Add( currentAuxiliaryPoint );
            currentAuxiliaryPoint                  = target + Vector3.Left*displacement;
            _auxiliaryPointsForDrawing.Add( currentAuxiliaryPoint );
            currentAuxiliaryPoint                  = target + Vector3.Right*displacement;
            _auxiliaryPointsForDrawing.Add( currentAuxiliaryPoint );
        }

        #endregion

        #region Private Methods Region

        // вспомогательная функция для отрисовки точки
        private void SetupDrawData( VertexPositionColor[] vAll )
        {
            // Both the device field and the manager come from InitializeGraphics; calling this
            // method before that fails on the null device.
            GraphicsDeviceManager manager = _graphicsDeviceManager;

            // Moves the origin to the centre of the viewport, in pixels, for the orthographic
            // screen-space projection below.
            Matrix world =
                Matrix.CreateTranslation( _graphicsDevice.Viewport.Width/2,
                                          _graphicsDevice.Viewport.Height/2, 0 );
            Matrix view = Matrix.CreateLookAt( new Vector3( 0, 0, 1 ),
                                               Vector3.Zero, Vector3.Up );
            Matrix projection =
                Matrix.CreateOrthographicOffCenter( 0, _graphicsDevice.Viewport.Width, _graphicsDevice.Viewport.Height,
                                                    0, 1, 1000 );

            // A new effect, vertex buffer and declaration are built on every Draw call, not
            // reused, so the previous ones are released first.
            if ( _basicEffect != null )
            {
                _basicEffect.Dispose();
                _vertexBuffer.Dispose();
                _vertexDeclaration.Dispose();
            }
            // The effect is built on the manager's device, while Draw issues the draw call on the
            // device field; the two are passed in together by InitializeGraphics.
            _basicEffect                           = new BasicEffect( manager.GraphicsDevice, null );
            _basicEffect.Alpha                     = 1.0f;
            // Vertex colours are switched on in Draw, and the lines come from the colour set on
            // each vertex, which the white diffuse colour leaves as it is.
            _basicEffect.DiffuseColor              = Vector3.One;
            _basicEffect.SpecularColor             = new Vector3( 0.25f, 0.25f, 0.25f );
            _basicEffect.SpecularPower             = 5.0f;
            _basicEffect.AmbientLightColor         = new Vector3( 0.75f, 0.75f, 0.75f );
            _basicEffect.DirectionalLight0.Enabled = true;
            _basicEffect.DirectionalLight0.DiffuseColor                                 = Vector3.One;
            _basicEffect.DirectionalLight0.Direction                                    = Vector3.Normalize( new Vector3( 1, -1, -1 ) );
            _basicEffect.DirectionalLight0.SpecularColor                                = Vector3.One;
            _basicEffect.DirectionalLight1.Enabled                                      = true;
            _basicEffect.DirectionalLight1.DiffuseColor                                 = new Vector3( 0.5f, 0.5f, 0.5f );
            _basicEffect.DirectionalLight1.Direction                                    = Vector3.Normalize( new Vector3( -1, -1, 1 ) );
            _basicEffect.DirectionalLight1.SpecularColor                                = new Vector3( 0.5f, 0.5f, 0.5f );
            // The lines carry no normals, so they are drawn unlit.
            _basicEffect.LightingEnabled                                                = false;
            // Draw overwrites World, View and Projection right after this method returns, so these
            // screen-space matrices are replaced by the camera's before any pass begins.
            _basicEffect.World                                                          = world;
            _basicEffect.View                                                           = view;
            _basicEffect.Projection                                                     = projection;

            // создаем вертекс буфер и устанавливаем для device
            _vertexBuffer = new VertexBuffer( manager.GraphicsDevice,
                                       VertexPositionColor.SizeInBytes*(vAll.Length),
                                       BufferUsage.None );
            // Copies all six coloured vertices into the newly created buffer, which is sized to
            // match the array exactly.
            _vertexBuffer.SetData( vAll );

            // декларируем вертексы
            _vertexDeclaration = new VertexDeclaration( manager.GraphicsDevice,
                                            VertexPositionColor.VertexElements );
            // The vertex declaration has to be set on the device so that it reads the
            // position-and-colour layout of the vertices.
            manager.GraphicsDevice.VertexDeclaration = _vertexDeclaration;
            manager.GraphicsDevice.Vertices[0].SetSource( _vertexBuffer, 0,
                                                          VertexPositionNormalTexture.SizeInBytes );

            // дальше происходит рендеринг в draw методе
        }

        #endregion
    }
}
