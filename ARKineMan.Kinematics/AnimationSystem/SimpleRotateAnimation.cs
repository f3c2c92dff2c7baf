#region Using Directives
using System;
using ARKineMan.Kinematics.InverseKinematicsSystem;
using Microsoft.Xna.Framework;
#endregion

namespace ARKineMan.Kinematics.AnimationSystem
{
    // класс который отвечает за пошаговый поворот тела фигуры ( torso и pelvis )
    // задается точка поворота и query body рассчитывает шаги для достижения этой точки
    static class SimpleRotateAnimation
    {
        #region Field  Region

        /// <summary>
        /// Chains are held in static fields so the private helpers can reach them; each Animate
        /// call overwrites them, so only one figure can be animated at a time.
        /// </summary>
        private static KinematicsChain _torso;
        private static KinematicsChain _leftPelvisPart;
        private static KinematicsChain _rightPelvisPart;
        private static KinematicsChain _leftLeg;
        private static KinematicsChain _rightLeg;
        private static Vector3 _rotationAxis;

        #endregion

        #region Public  Region

        // основная функция
        public static AnimationState Animate( Vector3        endPosition, KinematicsChain torso, KinematicsChain leftLeg,
                                              KinematicsChain rightLeg, KinematicsChain leftPelvisPart,
                                              KinematicsChain rightPelvisPart, Vector3 directionVector, String rotationSide )
        {
            _torso            = torso;
            _rightLeg         = rightLeg;
            _leftLeg          = leftLeg;
            _leftPelvisPart   = leftPelvisPart;
            _rightPelvisPart  = rightPelvisPart;
            // The turn axis is the negated unit Y, i.e. straight down, so a positive angle turns
            // the body the opposite way to a positive turn about +Y.
            Vector3 rotationAxis = -Vector3.UnitY;
           
            // вычислить начальный direction вектор
            directionVector = GetDirectionVector();

            // найти вектор в конечную точку
            Vector3 unitVectorToEndPosition                  = GetVectorToEndPosition( endPosition );

            // calculate rotation angle
            float rotationAngle                              = GetRotationAngle( directionVector, unitVectorToEndPosition );

            // to degrees
            float rotationAngleInDegrees = MathHelper.ToDegrees( rotationAngle );

            // проверка на завершение поворота ( точка достигнута)
            if (rotationAngleInDegrees < 14)
            {
                // финальный поворот
                if ( rotationSide == "left" )
                    DoFinalRotation( endPosition, "left" );
                if ( rotationSide == "right" )
                    DoFinalRotation( endPosition, "right" );
                
                // The finished state is returned even when rotationSide is neither "left" nor
                // "right", in which case no final turn is applied.
                return AnimationState.IsFinished;
            }

            // Any side other than "left" falls through to the right-hand branch, including null or
            // a misspelt value.
            if ( rotationSide == "left" )
            {
                // rotate body at rotationAngle ( left hand )
                RotateBody( rotationAngle/40, rotationAxis );

                // вычислить текущий direction вектор после поворота
                Vector3 currentDirectionVector           = GetDirectionVector();

                // вычислить угол. Тот же способ что выше
                float currentAngle                       = GetRotationAngle( currentDirectionVector, unitVectorToEndPosition );
                float rotationAngleInDegreesCurrent = MathHelper.ToDegrees( currentAngle );

                // проверка на завершение поворота
                if ( rotationAngleInDegreesCurrent < 14 )
                {
                    DoFinalRotation( endPosition, "left" );
                    return AnimationState.IsFinished;
                }
               
                // анимация не окончена
                return AnimationState.InProgress;
            } 
            else // "right"
            {
                // Each step turns by a fortieth of the remaining angle, so the steps shrink as the
                // body closes in; 90 degrees remaining gives a 2.25 degree step.
                RotateBody( -rotationAngle/40, rotationAxis );

                Vector3 currentDirectionVector = GetDirectionVector();

                float currentAngle = GetRotationAngle( currentDirectionVector, unitVectorToEndPosition );
                float rotationAngleInDegreesCurrent = MathHelper.ToDegrees( currentAngle );

                if ( rotationAngleInDegreesCurrent < 14 )
                {
                    DoFinalRotation( endPosition, "right" );
                    return AnimationState.IsFinished;
                }

                return AnimationState.InProgress;
            }
        }
        #endregion

        #region Private  Region
        // рассчет угла поворота
        private static float GetRotationAngle( Vector3 firstVector, Vector3 secondVector )
        {
            // вычисление угла между двух векторов
            firstVector.Normalize();
            secondVector.Normalize();
            
            // The dot product is widened to double and clamped to [-1, 1] because rounding can
            // push it just outside that range, where Math.Acos returns NaN.
            var dotProduct  = (Double)Vector3.Dot( firstVector, secondVector );
            dotProduct      = Math.Max( -1.0, Math.Min( 1.0, dotProduct ) );
            // The result lies in [0, pi] and carries no sign, so the caller's side string alone
            // decides which way to turn.
            var angle       = (float)Math.Acos( dotProduct );

            return angle;
        }

        // вычислить текущий direction вектор
        // вычисляется с помощью векторного произведения
        private static Vector3 GetDirectionVector()
        {
            // The cross product of the pelvis-part vector and the torso's own vector gives the
            // facing normal; swapping the operands would flip it to point backwards.
            Vector3 first  = _leftPelvisPart.LinkList[0].SecondJoint.WorldPosition - _torso.LinkList[0].FirstJoint.WorldPosition;
            Vector3 second = _torso.LinkList[0].SecondJoint.WorldPosition          - _torso.LinkList[0].FirstJoint.WorldPosition;

            var direction  = Vector3.Cross( first, second );
            // If both vectors are parallel the cross product is zero and normalizing yields NaN
            // components.
            direction.Normalize();

            return direction;
        }
        // найти вектор направления из центра тела до конечной точки
        private static Vector3 GetVectorToEndPosition( Vector3 endPosition )
        {
            Vector3 position   = endPosition;
            // The target is moved to the torso root's height, so the vector to it is horizontal
            // like the facing vector.
            position.Y         = _torso.LinkList[0].FirstJoint.WorldPosition.Y;
            Vector3 value      = position - _torso.LinkList[0].FirstJoint.WorldPosition;
            // When the target lies directly above or below the torso root the vector is zero and
            // normalizing it yields NaN components.
            value.Normalize();

            return value;
        }
        // повернуть фигуру несколько градусов
        private static void RotateBody( float angle, Vector3 axis )
        {
            // The torso and both pelvis parts turn by the same angle about the same axis, so the
            // body keeps its shape; the legs are not turned here.
            _torso.LinkList[0].RotateLinkAndItsChildren( angle, axis );
            _leftPelvisPart.LinkList[0].RotateLinkAndItsChildren( angle, axis );
            _rightPelvisPart.LinkList[0].RotateLinkAndItsChildren( angle, axis );
        }
        // когда body точно направлено в нужном направлении
        // атомарное движение
        private static void DoFinalRotation( Vector3 endPosition, String side )
        {
            // The angle is measured again from the current pose, so this single turn covers
            // whatever remains after the stepwise turns.
            Vector3 vectorToEndPosition     = GetVectorToEndPosition( endPosition );
            Vector3 directionVector         = GetDirectionVector();

            float angle                     = GetRotationAngle( directionVector, vectorToEndPosition );

            if (side=="left")
                RotateBody( angle, -Vector3.UnitY );
            if (side=="right")
                RotateBody( -angle, -Vector3.UnitY );
        }

        private static Boolean _animationStarted = false;
        
        #endregion
    }
}
